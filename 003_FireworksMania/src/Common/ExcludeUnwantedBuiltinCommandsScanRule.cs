/*
 * Quantum Console scan rule that keeps a fixed set of built-in command classes out of command
 * discovery. A scanned type is rejected when it is in the type set or its full name is in the name
 * set, and every other entity, including non-type members, is accepted.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using QFSW.QC;
using QFSW.QC.Extras;

namespace FireworksMania.Common;

public class ExcludeUnwantedBuiltinCommandsScanRule : IQcScanRule
{
    private readonly HashSet<Type> _ignoredTypes = new()
    {
        typeof(SceneCommands),
        typeof(HttpCommands),
        typeof(FileCommands),
        typeof(CoroutineCommands),
        typeof(MegaCommands),
        typeof(TypeCommands),
        typeof(GraphicsCommands),
        typeof(ScreenCommands),
        typeof(QuantumRegistry),
        typeof(UtilCommands),
        typeof(TimeCommands),
        typeof(QuantumParser),
    };

    /// <summary>
    /// Matched by Type.FullName, so no compile-time reference to this type is needed.
    /// </summary>
    private readonly HashSet<string> _ignoredTypeNames = new()
    {
        "QFSW.QC.Extras.EditorCommands"
    };

    public ScanRuleResult ShouldScan<T>(T entity) where T : ICustomAttributeProvider
    {
        if (entity is Type t)
        {
            // Either set alone is enough to reject the type.
            if (_ignoredTypes.Contains(t) || _ignoredTypeNames.Contains(t.FullName!))
            {
                return ScanRuleResult.Reject;
            }
        }

        return ScanRuleResult.Accept;
    }
}
