using System;

/// <summary>
/// Opens the part library's window, prints every key, mouse movement and mouse button it
/// receives, writes a line of text each frame and runs until Escape or the window is closed.
/// </summary>
public class Example
{
	public static void Main()
	{
		Video video = new Video();
		video.KeyDown += delegate(object sender, Video.KeyEventArgs e) { Console.WriteLine("key " + (int)e.Key + " " + e.Key); };
		video.MouseMovement += delegate(object sender, Video.MouseMovementEventArgs e) { Console.WriteLine("mouse " + e); };
		video.MouseButton += delegate(object sender, Video.MouseButtonEventArgs e) { Console.WriteLine("button " + e.Buttons); };
		FontBitmapped font = new FontBitmapped();
		while (!video.Quit)
		{
			font.Write(10, 25, "PRESS ESCAPE TO QUIT");
			video.Display();
		}
	}
}
