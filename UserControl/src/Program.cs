using Interop;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace UserControl
{
    class Program
    {
        static void Main(string[] args)
        {
            InteropService service = new InteropService("Bridelia", 
                -1, "127.0.0.1", 31337);
            // Zero is what GetCommand returns when no key is held.
            service.Send(0);
            while (true)
            {
                // Blocking on Result sends exactly one command per received state.
                GameState state = service.QueryForState<GameState>().Result;
                service.Send(GetCommand());
            }
        }

        private static byte GetCommand()
        {
            byte command = 0;
            // Bit 0x8000 is set while the key is down; each key ORs its own bit, so Left plus
            // Space gives 4 | 32 = 36.
            if ((GetAsyncKeyState(Keys.Left) & 0x8000) != 0)
            {
                command |= 4;
            }
            if ((GetAsyncKeyState(Keys.Right) & 0x8000) != 0)
            {
                command |= 8;
            }
            if ((GetAsyncKeyState(Keys.Up) & 0x8000) != 0)
            {
                command |= 1;
            }
            if ((GetAsyncKeyState(Keys.Down) & 0x8000) != 0)
            {
                command |= 2;
            }
            if ((GetAsyncKeyState(Keys.Space) & 0x8000) != 0)
            {
                command |= 32;
            }
            return command;
            
        }

        [DllImport("user32.dll")]
        static extern short GetAsyncKeyState(Keys vKey);
    }
}
