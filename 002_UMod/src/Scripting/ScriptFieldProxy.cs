/*
 * Reads and writes fields of a mod script type by name for one proxy. It looks each field up
 * through the type's cached field lookup, limited to static or instance fields as fixed at
 * construction. For instance access it uses the owner proxy's Instance as the target; a null owner
 * means a null target, which is what static fields need. Failures are rethrown or silently
 * ignored, depending on throwOnError.
 */
using System;
using System.Reflection;

namespace UMod.Scripting
{
    public sealed class ScriptFieldProxy : IScriptMemberProxy
    {
        bool isStatic = false;

        /// <summary>
        /// Both accessors resolve the field again on every access. A name that the cached lookup
        /// cannot find on the type is reported as a TargetException.
        /// </summary>
        public object this[string name]
        {
            get
            {
                try
                {
                    FieldInfo resultInfo = type.FindCachedField(name, isStatic);

                    if (resultInfo == null)
                        throw new TargetException(string.Format("Type '{0}' does not define a field called '{1}'", type, name));

                    object instReference = (owner != null) ? owner.Instance : null;
                    return resultInfo.GetValue(instReference);
                }
                catch (Exception e)
                {
                    // When throwOnError is false, a failed get returns null, which cannot be told
                    // apart from a field whose value is null. A failed set simply leaves the field
                    // unchanged.
                    if (throwOnError)
                        throw e;
                }

                return null;
            }
            set
            {
                try
                {
                    FieldInfo resultInfo = type.FindCachedField(name, isStatic);

                    if (resultInfo == null)
                        throw new TargetException(string.Format("Type '{0}' does not define a field called '{1}'", type, name));

                    object instReference = (owner != null) ? owner.Instance : null;
                    resultInfo.SetValue(instReference, value);
                }
                catch (Exception e)
                {
                    if (throwOnError)
                        throw e;
                }
            }
        }


        ScriptType type = null;
        /// <summary>
        /// Null for static proxies. For instance proxies it supplies the object whose field values
        /// are read and written.
        /// </summary>
        ScriptProxy owner = null;


        /// <summary>
        /// Defaults to true, so lookup and reflection errors reach the caller unless the field is
        /// cleared inside the assembly.
        /// </summary>
        internal bool throwOnError = true;


        internal ScriptFieldProxy(bool isStatic, ScriptType type, ScriptProxy owner = null)
        {
            this.isStatic = isStatic;
            this.type = type;
            this.owner = owner;
        }
    }
}
