/*
 * Relays key presses to subscribers of one static KeyDown event; KeyPressed hands the character to
 * CallKeyEventHandler, which raises it.
 */
using Talnetec;

namespace Talnetec.Video {
    public sealed class KeyBoard
    { 
    public delegate void KeyEventHandler(object sender, KeyEventArgs e);
    
    public class KeyEventArgs
    {
		public char Key;
		public KeyEventArgs(char Key) 
		{
			this.Key = Key;
		}
    }

    private KeyBoard() {
    }

    public static event KeyEventHandler KeyDown;

    public static void CallKeyEventHandler(char c) {
      // Every event is raised with a null sender.
      KeyDown(null, new KeyEventArgs(c));
    }

    public static void KeyPressed(char k) {
      CallKeyEventHandler(k);
    }


  }
}
