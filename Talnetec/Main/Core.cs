/*
 * Holds the shared static video, music, effect and configuration objects. Init builds them with
 * video before the configuration that writes into it, and PostInit opens the display once
 * command-line settings are applied.
 */
using Talnetec.Main;
using Talnetec.Video;

namespace Talnetec.Main
{
	public sealed class Core
	{
		public static Video.Video Video;
		public static Configuration Configuration;
		public static EffectManager EffectManager;
		public static Music Music;
		
		private Core()
		{}
		
		public static void Init()
		{
			Video = new Talnetec.Video.VideoSdl();
			Music = new Music();
			EffectManager = new EffectManager();
			EffectManager.LoadAllModules("data/effects");
			Configuration = new Configuration();
			Configuration.Load("configuration.xml");
		}
		public static void PostInit()
		{
			Video.Init();
		}
	}
}
