/*
 * Maps Unity component types to shared provider objects that read and replace the content a
 * component displays. A static constructor scans the loaded assemblies once for types marked with
 * ModdableComponentAssetProviderAttribute, creates one instance of each through its parameterless
 * constructor and keys it by the attribute's component type. Lookups match the component's exact
 * runtime type first and fall back to a registered base type. The generic subclass casts the
 * incoming Component to TComponent and forwards to typed abstract overloads, so its subclasses
 * only receive components of their own type.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UMod.Shared;
using UnityEngine;

namespace UMod.Moddable
{
    public abstract class ModdableComponentContentProvider<TComponent> : ModdableComponentContentProvider where TComponent : Component
    {
        /// <summary>
        /// A component that is not a TComponent yields null rather than an exception.
        /// </summary>
        public override ModdableComponentContent[] GetActiveContentForComponent(Component component)
        {
            var comp = component as TComponent;

            if (comp == null)
                return null;

            return GetActiveContentForComponent(comp);
        }

        /// <summary>
        /// A component that is not a TComponent returns false, which AppliedModdableContent treats
        /// as a failed apply or revert.
        /// </summary>
        public override bool ReplaceActiveContentForComponent(Component component, ModdableComponentContent content)
        {
            var comp = component as TComponent;

            if (comp == null)
                return false;

            return ReplaceActiveContentForComponent(comp, content);
        }

        public abstract ModdableComponentContent[] GetActiveContentForComponent(TComponent component);
        public abstract bool ReplaceActiveContentForComponent(TComponent component, ModdableComponentContent content);
    }

    public abstract class ModdableComponentContentProvider
    {
        /// <summary>
        /// Written only by the static constructor, holding one shared provider instance per
        /// component type.
        /// </summary>
        private static Dictionary<Type, ModdableComponentContentProvider> componentContentProviders;

        static ModdableComponentContentProvider()
        {
            componentContentProviders = new Dictionary<Type, ModdableComponentContentProvider>();

            // A static constructor runs once, on first use of the type, so assemblies loaded after
            // that are not scanned.
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    // the types that did load are still searched
                    types = Array.FindAll(e.Types, t => t != null);
                }

                foreach (var type in types)
                {
                    // Inherit is false, so only an attribute declared on the type itself counts; a
                    // subclass of a marked provider is not registered unless it is marked too.
                    if (type.IsDefined(typeof(ModdableComponentAssetProviderAttribute), false))
                    {
                        if (!typeof(ModdableComponentContentProvider).IsAssignableFrom(type))
                        {
                            Log.Warning("The moddable content provider type '", type, "' must inherit from '", typeof(ModdableComponentContentProvider), "'. This content provide will be ignored!");
                            continue;
                        }

                        var attr = (ModdableComponentAssetProviderAttribute)type.GetCustomAttributes(typeof(ModdableComponentAssetProviderAttribute), false)[0];
                        ModdableComponentContentProvider shared = null;

                        try
                        {
                            // Throws for abstract types or types without a public parameterless
                            // constructor; the failure is only logged and the type is skipped.
                            shared = (ModdableComponentContentProvider)Activator.CreateInstance(type);
                        }
                        catch
                        {
                            Log.Warning("Failed to create a shared instance of the moddable content provider '", type, "'. Make sure a default paramterless constructor is defined");
                        }

                        if (shared != null)
                        {
                            try
                            {
                                // Dictionary.Add throws on a duplicate key, so the first provider
                                // found for a component type is kept and later ones are logged and
                                // ignored; assembly and type order decide which comes first.
                                componentContentProviders.Add(attr.componentType, shared);
                            }
                            catch
                            {
                                Log.Error(typeof(ModdableComponentContentProvider), "A component provider has already been registered for the component type '", attr.componentType, "'. The component provider '", type, "' will be ignored!");
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the moddable component content provider for the specified object component
        /// </summary>
        /// <param name="component">The component used to locate the provider. Commonly the component used to display the moddable object</param>
        /// <returns>The component moddable asset provider or null if the target component is not fully supported</returns> 
        public static ModdableComponentContentProvider GetComponentContentProviderForComponent(Component component)
        {
            if (component == null)
                throw new ArgumentNullException("component");

            // Uses the runtime type, so a subclass of a registered component type misses the exact
            // lookup and goes to the fallback loop.
            var componentType = component.GetType();

            if (componentContentProviders.TryGetValue(componentType, out var provider))
                return provider;
            else
            {
                // Try compatible providers too
                foreach (var pair in componentContentProviders)
                {
                    // Takes the first registered type the component derives from; dictionary
                    // enumeration order is not specified, so with providers for both a class and
                    // its base either may be returned.
                    if (pair.Key.IsAssignableFrom(componentType))
                    {
                        provider = pair.Value;
                        break;
                    }
                }
            }

            // Null when neither the exact nor the assignable lookup matches.
            return provider;
        }

        public abstract ModdableComponentContent[] GetActiveContentForComponent(Component component);

        /// <summary>
        /// Returns true when the content was placed on the component; AppliedModdableContent uses
        /// the same call both to apply modded content and to restore the initial content.
        /// </summary>
        public abstract bool ReplaceActiveContentForComponent(Component component, ModdableComponentContent content);
    }
}
