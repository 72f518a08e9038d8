/*
 * Loads mod assemblies into the running application, optionally checks their code against the
 * configured security restrictions first, and tracks each loaded assembly per mod domain. Every
 * public loader funnels into one of the three LoadAssembly overloads (AssemblyName, bytes, bytes
 * with symbols). Each overload reads the runtime security mode and either calls a
 * SecurityCheckAssembly overload or loads directly. A successful load wraps the Assembly in a
 * ScriptAssembly and appends it to the domain's list. The LoadAndActivate variants then pass that
 * assembly to the execution context. A static list of live domains lets a runtime request for a
 * host context be traced back to the domain that owns the requesting type's assembly.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Security;
using System.IO;

using Trivial.CodeSecurity;

using UnityEngine;

using UMod.Settings;
using UMod.Shared;
using UMod.Interface.Runtime;
using UMod.Scripting.Runtime;

namespace UMod.Scripting
{
    /// <summary>
    /// One instance exists per mod context. It stays usable until Kill nulls the sandbox reference,
    /// after which CheckDisposed makes guarded members throw ObjectDisposedException.
    /// </summary>
    public class ScriptDomain
    {
        /// <summary>
        /// Every constructed domain is added here and removed again by Kill.
        /// OnRuntimeRequestHostContext searches this list to map a type back to its owning domain.
        /// </summary>
        internal static List<ScriptDomain> activeDomains = new List<ScriptDomain>();
        /// <summary>
        /// Assemblies in this list are refused by IsAssemblyBlackListed, which ScriptMasterDomain
        /// consults before it links a type.
        /// </summary>
        static List<Assembly> assemblyBlackList = new List<Assembly>();

        // Main //
        AppDomain sandbox = null;
        /// <summary>
        /// Every ScriptAssembly loaded through this domain, in load order. ResolveType and
        /// OnRuntimeRequestHostContext scan it linearly.
        /// </summary>
        List<ScriptAssembly> assemblies = new List<ScriptAssembly>();
        /// <summary>
        /// Created in the constructor from the mod context. It receives assemblies in
        /// ActivateAssembly and supplies the host context of its current execution.
        /// </summary>
        ScriptExecutionContext executionContext = null;


        //////
        #region Properties
        public ScriptAssembly[] Assemblies
        {
            // Copies the list under the instance lock, so the returned array is a snapshot that
            // later loads do not change.
            get
            {
                CheckDisposed();

                lock (this)
                    return assemblies.ToArray();
            }
        }

        /// <summary>
        /// Unlike Assemblies, this hands out the live list rather than a copy.
        /// </summary>
        public IEnumerable<ScriptAssembly> EnumerateAssemblies
        {
            get
            {
                CheckDisposed();

                lock (this)
                    return assemblies;
            }
        }

        /// <summary>
        /// Relies on the sandbox field being non-null from construction until Kill clears it.
        /// </summary>
        public bool IsDisposed
        {
            get
            {
                return sandbox == null;
            }
        }

        public ScriptExecutionContext ExecutionContext
        {
            get
            {
                return executionContext;
            }
        }
        #endregion  // End Properties
        /////
        #region Secondary Constructs
        internal ScriptDomain(ModContext context)
        {
            // Registering in activeDomains here is what lets OnRuntimeRequestHostContext find this
            // domain's assemblies.
            activeDomains.Add(this);
            // The sandbox is the application's current AppDomain, so loaded assemblies share the
            // host's domain. Its non-null value also acts as the "not disposed" flag.
            sandbox = AppDomain.CurrentDomain;
            executionContext = new ScriptExecutionContext(context);
        }

        /// <summary>
        /// The type initializer hooks the host-context request event exactly once per process,
        /// before any domain is used.
        /// </summary>
        static ScriptDomain()
        {
            ModContextProvider.OnRuntimeRequestHostContext += OnRuntimeRequestHostContext;
        }


        /// <summary>
        /// Takes the assembly of the requesting type and scans every active domain's assemblies for
        /// that same Assembly object. The first match returns that domain's current execution host
        /// context. Null is returned when no loaded mod assembly contains the type, for example a
        /// type from the host's own code.
        /// </summary>
        static HostContext OnRuntimeRequestHostContext(Type typeContext)
        {
            var sourceAssembly = typeContext.Assembly;

            foreach (var domain in activeDomains)
                foreach (var assembly in domain.EnumerateAssemblies)
                    if (assembly.RawAssembly == sourceAssembly)
                        return domain.executionContext.CurrentExecution.HostContext;

            return null;
        }
        #endregion  // End Secondary Constructs
        /////
        #region Functions
        public ScriptAssembly LoadAssemblyFromResources(string resourcePath, byte[] securityHash = null)
        {
            // Resources.Load returns null when nothing exists at the path or the asset is not a
            // TextAsset; that case becomes a DllNotFoundException. Otherwise the asset's raw bytes
            // go to the byte-array LoadAssembly.
            TextAsset assetdll = Resources.Load<TextAsset>(resourcePath);

            if (assetdll == null)
                throw new System.DllNotFoundException(string.Format("Failed to load dll from resources path '{0}'", resourcePath));

            return LoadAssembly(assetdll.bytes, securityHash);
        }

        public ScriptAssembly LoadAssembly(string fullPath, byte[] securityHash = null)
        {
            // Checks that the file exists, then reads the whole file and delegates to the
            // byte-array overload. File paths therefore get the same security handling as raw
            // bytes.
            if (!File.Exists(fullPath))
                throw new System.DllNotFoundException(string.Format("Failed to load dll at '{0}'", fullPath));

            return LoadAssembly(File.ReadAllBytes(fullPath), securityHash);
        }

        /// <summary>
        /// With validation on, the assembly is located through the code base of the AssemblyName.
        /// Otherwise the name is passed straight to the AppDomain load.
        /// </summary>
        public ScriptAssembly LoadAssembly(AssemblyName name, byte[] securityHash = null)
        {
            CheckDisposed();

            Assembly code = null;
            ScriptAssembly assembly = null;
            CodeSecurityEngine engine = null;
            CodeSecurityReport report = null;

            // Only the AlwaysValidateCode and OnlyValidateUncheckedCode modes run the security
            // check; any other mode loads the code unchecked.
            if (ModScriptableAsset<UModSettings>.Active.RuntimeSecurityCheckMode == ModRuntimeSecurityCheck.AlwaysValidateCode || ModScriptableAsset<UModSettings>.Active.RuntimeSecurityCheckMode == ModRuntimeSecurityCheck.OnlyValidateUncheckedCode)
            {
                // Dropping the hash under AlwaysValidateCode stops a matching hash from skipping
                // validation. Under OnlyValidateUncheckedCode a hash that matches the generated
                // one still skips the full check.
                if (ModScriptableAsset<UModSettings>.Active.RuntimeSecurityCheckMode == ModRuntimeSecurityCheck.AlwaysValidateCode)
                    securityHash = null;

                // throwOnError is true, so a failed check surfaces as a SecurityException (or the
                // underlying load exception) rather than a false return. The public Try variants
                // rely on this to report failure.
                SecurityCheckAssembly(name, out code, out engine, out report, true, securityHash);
            }
            else
                code = sandbox.Load(name);

            // A ScriptAssembly is created and registered only when an Assembly was actually
            // obtained; otherwise the method returns null and the domain is unchanged.
            if (code != null)
            {
                assembly = new ScriptAssembly(this, code, engine, report);
                AddAssembly(assembly);
            }

            return assembly;
        }

        /// <summary>
        /// Works like the AssemblyName overload but takes the raw image bytes, which are both
        /// checked and loaded.
        /// </summary>
        public ScriptAssembly LoadAssembly(byte[] data, byte[] securityHash = null)
        {
            CheckDisposed();

            Assembly code = null;
            ScriptAssembly assembly = null;
            CodeSecurityEngine engine = null;
            CodeSecurityReport report = null;

            if (ModScriptableAsset<UModSettings>.Active.RuntimeSecurityCheckMode == ModRuntimeSecurityCheck.AlwaysValidateCode || ModScriptableAsset<UModSettings>.Active.RuntimeSecurityCheckMode == ModRuntimeSecurityCheck.OnlyValidateUncheckedCode)
            {
                if (ModScriptableAsset<UModSettings>.Active.RuntimeSecurityCheckMode == ModRuntimeSecurityCheck.AlwaysValidateCode)
                    securityHash = null;

                SecurityCheckAssembly(data, out code, out engine, out report, true, securityHash);
            }
            else
                code = sandbox.Load(data);

            if (code != null)
            {
                assembly = new ScriptAssembly(this, code, engine, report);
                AddAssembly(assembly);
            }

            return assembly;
        }

        /// <summary>
        /// The debug symbols reach the load only on the unchecked branch. The validated branch goes
        /// through the byte-array SecurityCheckAssembly, which takes no symbols.
        /// </summary>
        public ScriptAssembly LoadAssemblyWithSymbols(byte[] data, byte[] mdbSymbols, byte[] securityHash = null)
        {
            CheckDisposed();

            Assembly code = null;
            ScriptAssembly assembly = null;
            CodeSecurityEngine engine = null;
            CodeSecurityReport report = null;

            if (ModScriptableAsset<UModSettings>.Active.RuntimeSecurityCheckMode == ModRuntimeSecurityCheck.AlwaysValidateCode || ModScriptableAsset<UModSettings>.Active.RuntimeSecurityCheckMode == ModRuntimeSecurityCheck.OnlyValidateUncheckedCode)
            {
                if (ModScriptableAsset<UModSettings>.Active.RuntimeSecurityCheckMode == ModRuntimeSecurityCheck.AlwaysValidateCode)
                    securityHash = null;

                SecurityCheckAssembly(data, out code, out engine, out report, true, securityHash);
            }
            else
                code = sandbox.Load(data, mdbSymbols);

            if (code != null)
            {
                assembly = new ScriptAssembly(this, code, engine, report);
                AddAssembly(assembly);
            }

            return assembly;
        }

        public bool TryLoadAssembly(string fullPath, out ScriptAssembly result, byte[] securityHash = null)
        {
            // Any exception from loading or validation, including a missing file or a failed
            // security check, is turned into false with a null result.
            try
            {
                result = LoadAssembly(fullPath, securityHash);
                return true;
            }
            catch (SecurityException)
            {
                result = null;
                return false;
            }
            catch (Exception)
            {
                result = null;
                return false;
            }
        }

        public bool TryLoadAssembly(AssemblyName name, out ScriptAssembly result, byte[] securityHash = null)
        {
            try
            {
                result = LoadAssembly(name, securityHash);
                return true;
            }
            catch (SecurityException)
            {
                result = null;
                return false;
            }
            catch (Exception)
            {
                result = null;
                return false;
            }
        }

        public bool TryLoadAssembly(byte[] data, out ScriptAssembly result, byte[] securityHash = null)
        {
            try
            {
                result = LoadAssembly(data, securityHash);
                return true;
            }
            catch (SecurityException)
            {
                result = null;
                return false;
            }
            catch (Exception)
            {
                result = null;
                return false;
            }
        }

        public bool TryLoadAssemblyWithSymbols(byte[] data, byte[] mdbSymbols, out ScriptAssembly result, byte[] securityHash = null)
        {
            try
            {
                result = LoadAssemblyWithSymbols(data, mdbSymbols, securityHash);
                return true;
            }
            catch (SecurityException)
            {
                result = null;
                return false;
            }
            catch (Exception)
            {
                result = null;
                return false;
            }
        }


        /// <summary>
        /// The LoadAndActivate methods load first and call ActivateAssembly only for a non-null
        /// result. A failed load skips activation and either returns null or lets the load's
        /// exception propagate.
        /// </summary>
        public ScriptAssembly LoadAndActivateAssemblyFromResources(string resourcePath, byte[] securityHash = null)
        {
            ScriptAssembly result = LoadAssemblyFromResources(resourcePath, securityHash);

            if (result == null)
                return null;

            executionContext.ActivateAssembly(result);
            return result;
        }

        public ScriptAssembly LoadAndActivateAssembly(string fullpath, byte[] securityHash = null)
        {
            ScriptAssembly result = LoadAssembly(fullpath, securityHash);

            if (result == null)
                return null;

            executionContext.ActivateAssembly(result);
            return result;
        }

        public ScriptAssembly LoadAndActivateAssembly(AssemblyName name, byte[] securityHash = null)
        {
            ScriptAssembly result = LoadAssembly(name, securityHash);

            if (result == null)
                return null;

            executionContext.ActivateAssembly(result);
            return result;
        }

        public ScriptAssembly LoadAndActivateAssembly(byte[] bytes, byte[] securityHash = null)
        {
            ScriptAssembly result = LoadAssembly(bytes, securityHash);

            if (result == null)
                return null;

            executionContext.ActivateAssembly(result);
            return result;
        }

        public ScriptAssembly LoadAndActivateAssemblyWithSymbols(byte[] bytes, byte[] mdbSymbols, byte[] securityHash = null)
        {
            ScriptAssembly result = LoadAssemblyWithSymbols(bytes, mdbSymbols, securityHash);

            if (result == null)
                return null;

            executionContext.ActivateAssembly(result);
            return result;
        }

        /// <summary>
        /// The TryLoadAndActivate methods activate only after a successful load. Exceptions thrown
        /// by ActivateAssembly itself are not caught here.
        /// </summary>
        public bool TryLoadAndActivateAssembly(string fullpath, out ScriptAssembly assembly, byte[] securityHash = null)
        {
            if (!TryLoadAssembly(fullpath, out assembly, securityHash))
                return false;

            executionContext.ActivateAssembly(assembly);
            return true;
        }

        public bool TryLoadAndActivateAssembly(AssemblyName name, out ScriptAssembly assembly, byte[] securityHash = null)
        {
            if (!TryLoadAssembly(name, out assembly, securityHash))
                return false;

            executionContext.ActivateAssembly(assembly);
            return true;
        }

        public bool TryLoadAndActivateAssembly(byte[] bytes, out ScriptAssembly assembly, byte[] securityHash = null)
        {
            if (!TryLoadAssembly(bytes, out assembly, securityHash))
                return false;

            executionContext.ActivateAssembly(assembly);
            return true;
        }

        public bool TryLoadAndActivateAssemblyWithSymbols(byte[] bytes, byte[] mdbSymbols, out ScriptAssembly assembly, byte[] securityHash = null)
        {
            if (!TryLoadAssemblyWithSymbols(bytes, mdbSymbols, out assembly, securityHash))
                return false;

            executionContext.ActivateAssembly(assembly);
            return true;
        }


        /// <summary>
        /// Builds a CodeSecurityEngine from the file. It loads without a full check when no
        /// restrictions are configured or the supplied hash equals the engine's generated hash.
        /// Otherwise it runs the restriction check, logs and either throws or returns false on
        /// failure, and loads the file on success.
        /// </summary>
        public bool SecurityCheckAssembly(string fullpath, out Assembly validatedAssembly, out CodeSecurityEngine securityEngine, out CodeSecurityReport securityReport, bool throwOnError = false, byte[] securityHash = null)
        {
            validatedAssembly = null;
            securityEngine = null;
            securityReport = null;

            try
            {
                securityEngine = new CodeSecurityEngine(fullpath);

                // Short-circuiting means GenerateSecurityHash runs only when restrictions exist
                // and a hash was supplied. A null hash always falls through to full validation.
                if (ModScriptableAsset<UModSettings>.Active.SecurityRestrictions == null || (securityHash != null && IsSecurityHashValidated(securityHash, securityEngine.GenerateSecurityHash())))
                {
                    validatedAssembly = Assembly.LoadFrom(fullpath);
                    return true;
                }
                else if (securityHash != null)
                    Log.Warning(this, "Assembly '", Path.GetFileName(fullpath), "' has an unverified security hash. Code validation will run on this assembly");

                // securityReport stays null on the hash and no-restriction paths. Only this branch
                // fills it, and that value is what ScriptAssembly receives.
                if (!securityEngine.SecurityCheckAssembly(ModScriptableAsset<UModSettings>.Active.SecurityRestrictions, out securityReport))
                {
                    LogSecurityReport(securityReport);

                    if (throwOnError)
                        throw new System.Security.SecurityException(securityReport.GetSummaryText());

                    return false;
                }

                // The file is loaded only after the check passes, so a rejected assembly is never
                // loaded by this method.
                validatedAssembly = Assembly.LoadFrom(fullpath);
            }
            catch (Exception)
            {
                // With throwOnError false, every exception, including the SecurityException raised
                // just above, becomes a false return with the out values left as they were.
                if (throwOnError)
                    throw;
                else
                    return false;
            }

            return true;
        }

        /// <summary>
        /// The engine reads the file found through the name's escaped code base URI, converted to a
        /// local path. The assembly itself is loaded by name, so the name must resolve to that same
        /// file for the check to apply to the loaded code.
        /// </summary>
        public bool SecurityCheckAssembly(AssemblyName name, out Assembly validatedAssembly, out CodeSecurityEngine securityEngine, out CodeSecurityReport securityReport, bool throwOnError = false, byte[] securityHash = null)
        {
            validatedAssembly = null;
            securityEngine = null;
            securityReport = null;

            try
            {
                string path = new Uri(name.EscapedCodeBase).LocalPath;

                securityEngine = new CodeSecurityEngine(path);

                if (ModScriptableAsset<UModSettings>.Active.SecurityRestrictions == null || (securityHash != null && IsSecurityHashValidated(securityHash, securityEngine.GenerateSecurityHash())))
                {
                    validatedAssembly = Assembly.Load(name);
                    return true;
                }
                else if (securityHash != null)
                    Log.Warning(this, "Assembly '", name, "' has an unverified security hash. Code validation will run on this assembly");

                if (!securityEngine.SecurityCheckAssembly(ModScriptableAsset<UModSettings>.Active.SecurityRestrictions, out securityReport))
                {
                    LogSecurityReport(securityReport);

                    if (throwOnError)
                        throw new System.Security.SecurityException(securityReport.GetSummaryText());

                    return false;
                }

                validatedAssembly = Assembly.Load(name);
            }
            catch (Exception)
            {
                if (throwOnError)
                    throw;
                else
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Same flow as the path overload, but it works from an in-memory image. It also catches
        /// type-load failures separately so that each loader exception is logged.
        /// </summary>
        public bool SecurityCheckAssembly(byte[] assemblyData, out Assembly validatedAssembly, out CodeSecurityEngine securityEngine, out CodeSecurityReport securityReport, bool throwOnError = false, byte[] securityHash = null)
        {
            validatedAssembly = null;
            securityEngine = null;
            securityReport = null;

            try
            {
                // A null image is rejected inside the try, so with throwOnError false it yields
                // false instead of an exception.
                if (assemblyData == null)
                    throw new ArgumentNullException("assemblyData");

                securityEngine = new CodeSecurityEngine(assemblyData);

                if (ModScriptableAsset<UModSettings>.Active.SecurityRestrictions == null || (securityHash != null && IsSecurityHashValidated(securityHash, securityEngine.GenerateSecurityHash())))
                {
                    validatedAssembly = Assembly.Load(assemblyData);
                    return true;
                }
                else if (securityHash != null)
                    Log.Warning(this, "Assembly '", securityEngine.CheckAssemblyName, "' has an unverified security hash. Code validation will run on this assembly");

                if (!securityEngine.SecurityCheckAssembly(ModScriptableAsset<UModSettings>.Active.SecurityRestrictions, out securityReport))
                {
                    LogSecurityReport(securityReport);

                    if (throwOnError)
                        throw new System.Security.SecurityException(securityReport.GetSummaryText());

                    return false;
                }

                validatedAssembly = Assembly.Load(assemblyData);
            }
            catch (ReflectionTypeLoadException e)
            {
                // ReflectionTypeLoadException collects one exception per type that failed to load.
                // Logging each LoaderExceptions entry shows which dependency or type was the
                // cause, which the outer exception alone does not.
                UnityEngine.Debug.LogException(e);

                foreach (var x in e.LoaderExceptions)
                    UnityEngine.Debug.LogException(x);

                if (throwOnError)
                    throw;
                else
                    return false;
            }
            catch (Exception e)
            {
                if (throwOnError)
                    throw e;
                else
                    return false;
            }

            return true;
        }


        /// <summary>
        /// Clears the assembly list, stops the execution context, and removes the domain from the
        /// static registry. Nulling sandbox last makes IsDisposed true and makes later loads throw
        /// ObjectDisposedException.
        /// </summary>
        public void Kill()
        {
            assemblies.Clear();

            executionContext.Kill();

            if (activeDomains.Contains(this))
                activeDomains.Remove(this);

            sandbox = null;
        }


        /// <summary>
        /// Scans the assemblies in load order and returns the first ScriptType whose RawType is the
        /// given Type object, or null if none match.
        /// </summary>
        public ScriptType ResolveType(Type systemType)
        {
            foreach (var assembly in assemblies)
                foreach (var type in assembly.FindAllTypes(true))
                    if (type.RawType == systemType)
                        return type;

            return null;
        }


        internal void CheckDisposed()
        {
            if (sandbox == null)
                throw new ObjectDisposedException("The 'ScriptDomain' has already been disposed");
        }

        internal void AddAssembly(ScriptAssembly assembly)
        {
            assemblies.Add(assembly);
        }

        /// <summary>
        /// Does nothing unless illegal-reference logging is enabled in the settings. Whether
        /// repeated occurrences are listed is a separate setting passed to GetAllEntries.
        /// </summary>
        internal void LogSecurityReport(CodeSecurityReport report)
        {
            if (!ModScriptableAsset<UModSettings>.Active.LogSecurityIllegalReferences)
                return;

            // Reference entries are tab-indented so they read as details under the preceding
            // non-reference entry.
            foreach (var entry in report.GetAllEntries(ModScriptableAsset<UModSettings>.Active.LogSecurityIllegalReferenceOccurences))
                if (entry.EntryType == CodeSecurityReportEntry.ReportEntryType.Reference)
                    Log.Error(this, "\t", entry.Message);
                else
                    Log.Error(this, entry.Message);

            // The summary is logged as an error for an unverified report and as a normal message
            // otherwise.
            if (!report.IsSecurityVerified)
                Log.Error(this, report.GetSummaryText());
            else
                Log.Message(this, report.GetSummaryText());
        }


        internal static bool IsAssemblyBlackListed(System.Reflection.Assembly assembly)
        {
            return assemblyBlackList.Contains(assembly);
        }

        /// <summary>
        /// Compares the two hashes byte by byte. A null expected hash or a length mismatch fails at
        /// once. For example, {1,2,3} against {1,2,4} passes the length test and fails at index 2.
        /// </summary>
        internal static bool IsSecurityHashValidated(byte[] checkSecurityHash, byte[] generatedSecurityHash)
        {
            if (checkSecurityHash == null)
                return false;

            if (checkSecurityHash.Length != generatedSecurityHash.Length)
                return false;

            for (int i = 0; i < generatedSecurityHash.Length; i++)
                if (generatedSecurityHash[i] != checkSecurityHash[i])
                    return false;

            return true;
        }
        #endregion  // End Function
    }
}
