// Stand-in for the 16-relay board's driver (a device, not rebuilt): it opens no serial port and
// prints one line a command to standard output; opening a relay the board does not have throws.
using System;

namespace CABoardInterface
{
    public class CABoard16 : IDisposable
    {
        private readonly string _comPort;

        public CABoard16(string comPort, int baudRate)
        {
            _comPort = comPort;
        }

        public void OpenRelay(int relay)
        {
            if (relay < 0 || relay > 15)
            {
                throw new ArgumentOutOfRangeException("relay");
            }
            Console.WriteLine("{0}: relay {1} open", _comPort, relay);
        }

        public void CloseRelay(int relay)
        {
            Console.WriteLine("{0}: relay {1} close", _comPort, relay);
        }

        public void Dispose()
        {
        }
    }
}
