using System;
using Connectivity.Library.Common.ContentCenter.Objects;
namespace Connectivity.Library.Common.Utilities
{
    [Obsolete("** remove immediately **")]
  #pragma warning disable
    public enum TokenKind
    {
        Unknown,
        Word,
        Number,
        QuotedString,
        WhiteSpace,
        Symbol,
        Other,
        EOL,
        EOF,
    }
  #pragma warning restore
   
}
