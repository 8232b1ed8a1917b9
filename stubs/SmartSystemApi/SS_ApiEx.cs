// Stand-in for SS_ApiEx, the SmartSystems server's API (SSAPI). The real assembly is
// installed with the SmartSystems server, is its maker's and is served by no registry;
// this stand-in holds only the members that the Property Viewer calls, so that the
// program builds. No SmartSystems server stands behind it: the licence check always
// refuses and no connection is ever opened. An installation with the SmartSystems
// server references the real SSAPI assembly in its place.
using System.Text;

namespace Intermec.DeviceManagement.SmartSystem
{
    public class SS_ApiEx
    {
        private const uint E_SSAPI_OPEN_CONN_FAILED = 0xC16E0022;
        private const uint E_SSAPI_CONN_NOT_OPENED = 0xC16E0027;
        private const uint E_SSAPI_FUNCTION_UNAVAILABLE = 0xC16E0033;

        public SS_ApiEx(string applicationName)
        {
        }

        public uint DebugLevel { get; set; }

        // the licence check: no key is valid for the stand-in
        public uint Init(byte[] key)
        {
            return E_SSAPI_FUNCTION_UNAVAILABLE;
        }

        public uint Connect(uint timeout)
        {
            return E_SSAPI_OPEN_CONN_FAILED;
        }

        public uint DoAction(string core, string action, string xml, StringBuilder result, string client)
        {
            return E_SSAPI_CONN_NOT_OPENED;
        }

        public void Disconnect()
        {
        }
    }
}
