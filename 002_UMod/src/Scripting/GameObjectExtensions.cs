/*
 * Extension methods that find components on a GameObject, on it and its children, or on it and its
 * parents. Each match is wrapped as a ScriptProxy through the current execution of the script
 * type's domain. Every method throws ArgumentNullException for a null ScriptType. When the type is
 * not a MonoBehaviour, single lookups return null and plural lookups return an empty array. Before
 * registration, the ScriptType is replaced by one built from the component's runtime type when the
 * two differ, so a search by base type registers the derived type it finds.
 */
using System;

using UMod.Scripting.Interop;

using UnityEngine;

namespace UMod.Scripting
{
    public static class GameObjectExtensions
    {
        public static ScriptProxy GetComponentProxy(this GameObject obj, ScriptType type)
        {
            if (type == null)
                throw new ArgumentNullException(nameof(type));

            if (type.IsMonoBehaviour)
            {
                // The as-cast yields null both when nothing matches and when the match is not a
                // MonoBehaviour; either way the method returns null.
                MonoBehaviour component = obj.GetComponent(type.RawType) as MonoBehaviour;
                if (component != null)
                {
                    // The domain is read from the requested type before that type may be replaced
                    // below.
                    ScriptDomain domain = type.Assembly.Domain;
                    Type exactType = component.GetType();
                    // Example: searching by a base script type B on an object holding subclass D
                    // gives exactType D, so a new ScriptType for D is registered.
                    if(exactType != type.RawType)
                        type = new ScriptType(exactType);

                    return domain.ExecutionContext.CurrentExecution.RegisterComponentScript(component, type);
                }
            }

            return null;
        }

        public static ScriptProxy GetComponentProxyInChildren(this GameObject obj, ScriptType type)
        {
            if (type == null)
                throw new ArgumentNullException(nameof(type));

            if (type.IsMonoBehaviour)
            {
                // Searches obj itself first, then its descendants; this overload skips components
                // on inactive objects.
                MonoBehaviour component = obj.GetComponentInChildren(type.RawType) as MonoBehaviour;
                if (component != null)
                {
                    ScriptDomain domain = type.Assembly.Domain;
                    Type exactType = component.GetType();
                    if (exactType != type.RawType)
                        type = new ScriptType(exactType);

                    return domain.ExecutionContext.CurrentExecution.RegisterComponentScript(component, type);
                }
            }

            return null;
        }

        public static ScriptProxy GetComponentProxyInParent(this GameObject obj, ScriptType type)
        {
            if (type == null)
                throw new ArgumentNullException(nameof(type));

            if (type.IsMonoBehaviour)
            {
                // Searches obj itself first, then its ancestors.
                MonoBehaviour component = obj.GetComponentInParent(type.RawType) as MonoBehaviour;
                if (component != null)
                {
                    ScriptDomain domain = type.Assembly.Domain;
                    Type exactType = component.GetType();
                    if (exactType != type.RawType)
                        type = new ScriptType(exactType);

                    return domain.ExecutionContext.CurrentExecution.RegisterComponentScript(component, type);
                }
            }

            return null;
        }

        public static ScriptProxy[] GetComponentProxies(this GameObject obj, ScriptType type)
        {
            if (type == null)
                throw new ArgumentNullException(nameof(type));

            // Returns an empty array rather than null so callers can iterate the result directly.
            if (!type.IsMonoBehaviour)
                return new ScriptProxy[0];

            var components = obj.GetComponents(type.RawType);
            var componentProxies = new ScriptProxy[components.Length];

            for (int i = 0; i < componentProxies.Length; i++)
            {
                var component = components[i] as MonoBehaviour;

                // The domain is re-read on each pass from the current type, which an earlier pass
                // may have replaced.
                var domain = type.Assembly.Domain;
                Type exactType = component.GetType();
                // After this step, type.RawType always equals the component's exact type. The
                // replacement carries into the next pass, so a run of same-typed components builds
                // only one new ScriptType.
                if (exactType != type.RawType)
                    type = new ScriptType(exactType);

                componentProxies[i] = domain.ExecutionContext.CurrentExecution.RegisterComponentScript(component, type);
            }

            return componentProxies;
        }

        public static ScriptProxy[] GetComponentProxiesInChildren(this GameObject obj, ScriptType type, bool includeInactive = false)
        {
            if (type == null)
                throw new ArgumentNullException(nameof(type));

            if (!type.IsMonoBehaviour)
                return new ScriptProxy[0];

            // When includeInactive is false, components on inactive objects are left out.
            var components = obj.GetComponentsInChildren(type.RawType, includeInactive);
            var componentProxies = new ScriptProxy[components.Length];

            for (int i = 0; i < componentProxies.Length; i++)
            {
                var component = components[i] as MonoBehaviour;

                var domain = type.Assembly.Domain;
                Type exactType = component.GetType();
                if (exactType != type.RawType)
                    type = new ScriptType(exactType);

                componentProxies[i] = domain.ExecutionContext.CurrentExecution.RegisterComponentScript(component, type);
            }

            return componentProxies;
        }

        public static ScriptProxy[] GetComponentProxiesInParent(this GameObject obj, ScriptType type, bool includeInactive = false)
        {
            if (type == null)
                throw new ArgumentNullException(nameof(type));

            if (!type.IsMonoBehaviour)
                return new ScriptProxy[0];

            // Same as above, but walking from obj up through its parents.
            var components = obj.GetComponentsInParent(type.RawType, includeInactive);
            var componentProxies = new ScriptProxy[components.Length];

            for (int i = 0; i < componentProxies.Length; i++)
            {
                var component = components[i] as MonoBehaviour;

                var domain = type.Assembly.Domain;
                Type exactType = component.GetType();
                if (exactType != type.RawType)
                    type = new ScriptType(exactType);

                componentProxies[i] = domain.ExecutionContext.CurrentExecution.RegisterComponentScript(component, type);
            }

            return componentProxies;
        }
    }
}
