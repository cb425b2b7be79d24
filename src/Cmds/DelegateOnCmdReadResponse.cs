using System;
using CWGenericBase;

namespace SELBERO.DTM.Cmds
{
    /// <summary>Delegate definition for the read response.</summary>
    public delegate void DelegateOnCmdReadResponse(object source, BaseTransactionInfo info, bool success);
}
