/*
 * Plays one music track through SDL_mixer and uses wall-clock time since playback started as the
 * demo's position. Pos feeds the synchronizer through UpdateSamples and the effect timers; seeking
 * shifts the start time and moves the mixer to match.
 */
using System;


using Tao.Sdl;


using Talnetec.Glue;

namespace Talnetec.Main
{
	public class Music
	{
		public System.Collections.Hashtable Samples;
		
		Synchronizer synchronizer;
		
		DateTime 		start;
		bool einde;
		// The mixer keeps only a pointer to the finished callback, so the delegate is held here
		// for as long as it is hooked.
		SdlMixer.MusicFinishedDelegate finished;
		IntPtr 		music;
		
		public void called()
		{
			einde = true;
		}
		public Music()
		{
			finished = new SdlMixer.MusicFinishedDelegate(called);
			SdlMixer.Mix_HookMusicFinished(finished);
			einde= false;
			Sdl.SDL_Init(Sdl.SDL_INIT_AUDIO);

			
			int audio_rate = 44100;
			short audio_format = (short)SdlMixer.MIX_DEFAULT_FORMAT;
			int audio_channels = 2;
			int audio_buffers = 4096;
		
			int result = SdlMixer.Mix_OpenAudio( audio_rate, audio_format, audio_channels, audio_buffers);
			if ( result == -1 )
			{
				throw new Talnetec.Exception("error initing sound stuff");
			}
				
			synchronizer = new Synchronizer();
			Samples = Parser.EventChannels;
			
			Samples[0] = 2.0;
			
			synchronizer.Load("data/synchronizer.xml");
			synchronizer.Samples = Parser.EventChannels;
		}
		
		
		public void UpdateSamples()
		{
			synchronizer.SetTime( Pos.TotalSeconds );
		}
		
		public void Seek( double seconds)
		{
			SdlMixer.Mix_RewindMusic();
			// Moving start later lowers Pos, so a positive argument steps backwards: at Pos 30 s,
			// Seek(1) gives 29 s. At Pos 0.5 s, Seek(1) would give -0.5 s, so start is reset and
			// Pos becomes zero.
			start+= TimeSpan.FromSeconds(seconds);
			
			if ( Pos < TimeSpan.FromSeconds(0) )
				start = DateTime.Now;
			
			SdlMixer.Mix_SetMusicPosition( (Pos.TotalSeconds ) );
		}
		
		public bool Einde()
		{
			return einde;
		}
		
		public TimeSpan Pos
		{
			get { return (DateTime.Now - start); }
		}
		
		public void Play(string fileName)
		{
			// When the track ends, MusicFinished ends the demo.
			finished = new SdlMixer.MusicFinishedDelegate(MusicFinished);
			// Replaces the constructor's hook, so called no longer sets einde after this point.
			SdlMixer.Mix_HookMusicFinished(finished);
			
			music = SdlMixer.Mix_LoadMUS( fileName );

			start = DateTime.Now; 
			
			int result = SdlMixer.Mix_PlayMusic( music, 0);
			
			if ( result == -1 )
			{
				throw new Talnetec.Exception("error loading music");
			}
			
			UpdateSamples();
		}
		
		public void Stop()
		{
			SdlMixer.Mix_HaltMusic();
			SdlMixer.Mix_FreeMusic(music);
		}
		
		public void MusicFinished()
		{
			Core.Video.Quit = true;
		}
	}
}
