using Tao.OpenGl;
using Tao.Sdl;
using Xunit;

// SDL's GL context is current only on the thread that opened the window.
[assembly: CollectionBehavior(DisableTestParallelization = true, MaxParallelThreads = 1)]

/// <summary>
/// The part library's Video window, opened once, and FontBitmapped drawing in it.
/// </summary>
public class VideoTests
{
	static Video video = new Video();
	// The modelview matrix as the constructor leaves it, read before any test resizes the window.
	static float[] modelview = Modelview();

	static float[] Modelview()
	{
		float[] m = new float[16];
		Gl.glGetFloatv(Gl.GL_MODELVIEW_MATRIX, m);
		return m;
	}

	[Fact]
	public void TheWindowStartsWithPixelCoordinatesFromItsTopLeft()
	{
		// x 0..640 maps to -1..1 and y 0..480 to 1..-1.
		Assert.Equal(2.0 / 640, modelview[0], 6);
		Assert.Equal(-2.0 / 480, modelview[5], 6);
		Assert.Equal(-1, modelview[12], 6);
		Assert.Equal(1, modelview[13], 6);
	}

	[Fact]
	public void KeysReachKeyDownAndEscapeQuits()
	{
		string keys = "";
		video.KeyDown += delegate(object sender, Video.KeyEventArgs e) { keys += e.Key; };
		SdlEvents.Key('p');
		video.Display();
		Assert.Equal("p", keys);
		Assert.False(video.Quit);
		SdlEvents.Key(Sdl.SDLK_ESCAPE);
		video.Display();
		Assert.True(video.Quit);
		video.Quit = false;
	}

	[Fact]
	public void AResizeEventSetsWidthAndHeight()
	{
		SdlEvents.Resize(400, 300);
		video.Display();
		Assert.Equal(400, video.Width);
		Assert.Equal(300, video.Height);
		SdlEvents.Resize(640, 480);
		video.Display();
	}

	[Fact]
	public void WriteDrawsItsTextWhereItIsAsked()
	{
		new FontBitmapped().Write(10, 25, "AB");
		byte[] frame = new byte[640 * 480];
		Gl.glReadPixels(0, 0, 640, 480, Gl.GL_RED, Gl.GL_UNSIGNED_BYTE, frame);
		int inside = 0, outside = 0;
		for (int y = 0; y < 480; y++)
			for (int x = 0; x < 640; x++)
				if (frame[y * 640 + x] == 255)
				{
					if (x >= 80 && x < 100 && y >= 236 && y < 254)
						inside++;
					else
						outside++;
				}
		Assert.True(inside > 20, inside + " white pixels in the text's place");
		Assert.Equal(0, outside);
	}
}
