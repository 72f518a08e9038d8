// Stand-in for Quantum Console's command attributes and scan rules (QFSW.QC): read by the stand-in's command registry.
using System;
using System.Reflection;

namespace QFSW.QC
{
    /// <summary>Makes a method, property or field a console command; the name defaults to the member's name.</summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
    public sealed class CommandAttribute : Attribute
    {
        public CommandAttribute(string aliasOverride = null, string description = null)
        {
            Alias = aliasOverride;
            Description = description;
        }

        public string Alias { get; }

        public string Description { get; }
    }

    /// <summary>Describes a command; registers nothing by itself.</summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class CommandDescriptionAttribute : Attribute
    {
        public CommandDescriptionAttribute(string description)
        {
            Description = description;
        }

        public string Description { get; }
    }

    public enum ScanRuleResult
    {
        Accept,
        Reject
    }

    /// <summary>Every implementation found in the loaded assemblies is asked before an assembly, type or member is scanned for commands.</summary>
    public interface IQcScanRule
    {
        ScanRuleResult ShouldScan<T>(T entity) where T : ICustomAttributeProvider;
    }
}
