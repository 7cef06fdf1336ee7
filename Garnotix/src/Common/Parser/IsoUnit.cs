using System.ComponentModel;

namespace Garnotix.Common.Parser
{
    /// <summary>
    /// The units UnitTextParser knows. Metres come first: a new parser builds its prefix table
    /// for this default value, and that table is the one holding "c".
    /// </summary>
    public enum IsoUnit
    {
        m = 0,
        [Description("")]
        None,
        [Description("%")]
        PerCent,
        s
    }
}
