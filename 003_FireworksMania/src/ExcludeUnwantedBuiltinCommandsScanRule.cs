/*
 * Quantum Console scan rule that hides ten built-in command and registry types from command
 * discovery. ShouldScan rejects an entity only when it is a Type contained in the set; every other
 * entity is accepted.
 */
using QFSW.QC;
using QFSW.QC.Extras;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace FireworksMania
{	
	public class ExcludeUnwantedBuiltinCommandsScanRule : IQcScanRule
	{
		private readonly HashSet<Type> _ignoredTypes;

		public ExcludeUnwantedBuiltinCommandsScanRule()
		{
			_ignoredTypes = new HashSet<Type>()
			{
				typeof(SceneCommands),
				typeof(HttpCommands),
				typeof(FileCommands),
				typeof(CoroutineCommands),
				typeof(MegaCommands),
				typeof(TypeCommands),
				typeof(QuantumMacros),
				typeof(GraphicsCommands),
				typeof(ScreenCommands),
				typeof(QuantumRegistry),
			};
		}

		public ScanRuleResult ShouldScan<T>(T entity) where T : ICustomAttributeProvider
		{
			return (entity is Type type && _ignoredTypes.Contains(type))
				? ScanRuleResult.Reject
				: ScanRuleResult.Accept;
		}
	}
}
