// Stand-in for the framework's core library (MELDADEX.APP.Core and its shared contracts).
using System;

namespace MELDADEX.APP.Core
{
    public class ValidationException : Exception
    {
        public ValidationException(string message) : base(message) { }
    }
}

namespace MELDADEX.APP.Core.Shared.Contracts
{
    public enum ItemType { Standard = 0 }

    public enum ItemClassType { Standard = 0 }
}
