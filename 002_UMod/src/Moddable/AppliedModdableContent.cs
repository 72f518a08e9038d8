using System;
using UMod.Shared;
using UnityEngine;

namespace UMod.Moddable
{
    public class AppliedModdableContent
    {
        /// <summary>
        /// The moddable content information applied to the target component
        /// </summary>
        public ModdableContent ModdableContent { get { return content; } }
        /// <summary>
        /// The target object that the moddable content is applied to
        /// </summary>
        public Component TargetComponent { get { return targetComponent; } }
        /// <summary>
        /// The component model content provider used to apply the moddable content for the target component
        /// </summary>
        public ModdableComponentContentProvider ContentProvider { get { return provider; } }
        /// <summary>
        /// The component model content initially assigned to the target component
        /// </summary>
        public ModdableComponentContent InitialComponentContent { get { return initialContent; } }
        /// <summary>
        /// Returns true if the initial content for the target component is part of a sharable asset
        /// </summary>
        public bool HasModdableContentIndex { get { return initialContent.ContentHasIndex; } }
        /// <summary>
        /// Returns the array index for the initial content for target component or -1 if the initial content was not part of a sharable asset
        /// </summary>
        public int ModdableContentIndex { get { return initialContent.ContentIndex; } }
        /// <summary>
        /// Returns the model host that owns the applied content.<br>This field is null until moddable content has been successfully applied to the target component</br>
        /// </summary>
        public ModHost OwningModHost { get { return owningHost; } }
        /// <summary>
        /// Returns true if the moddable content has been applied to target component
        /// </summary>
        public bool IsModdableContentApplied { get { return appliedMode == ModdableContentAppliedMode.Applied; } }
        /// <summary>
        /// Returns true if the mod has unloaded and moddable content has been reverted back to the initial content loaded by the app
        /// </summary>
        public bool IsModdableContentReverted { get { return appliedMode == ModdableContentAppliedMode.Reverted; } }
        /// <summary>
        /// The moddable content applied to the target object. This field is invalid until changes have been applied to the target component and is a default structure
        /// </summary>
        public ModdableComponentContent AppliedModdedContent { get { return moddedContent; } }


        private ModdableContent content = null;
        private Component targetComponent = null;
        private ModdableComponentContentProvider provider = null;
        private ModHost owningHost = null;
        private ModdableComponentContent initialContent;
        private ModdableComponentContent moddedContent;
        private ModdableContentAppliedMode appliedMode = ModdableContentAppliedMode.NotApplied;

        internal AppliedModdableContent(ModdableContent content, Component targetComponent,
          ModdableComponentContentProvider provider, ModdableComponentContent initialContent)
        {
            this.content = content;
            this.targetComponent = targetComponent;
            this.provider = provider;
            this.initialContent = initialContent;
        }

        /// <summary>
        /// Mods the specified target object with new mod object
        /// </summary>
        /// <param name="owningHost">The mod host that owns the specified content. Used for auto-revert on unload</param>
        /// <param name="content">The new model content to apply</param>
        /// <param name="assetName">The name of the root asset being replaced used for verbose logging</param>
        /// <returns>True if the moddable content is applied, otherwise false if an error occurred</returns>
        public bool ApplyModdableContent(ModHost owningHost, ModdableComponentContent content, string assetName)
        {
            // Check if content come from the asset manager and not a file e.g directory
            if (content.ContentHasIndex && !initialContent.ContentHasIndex)
                throw new ArgumentException(
                  "The specified content cannot be applied because there is no equatable revertable content. Make sure the specified content and the initial content has matching asset indexing");

            // Check if not loaded
            if (!owningHost.IsModLoaded)
                throw new ArgumentException("The specified mod host does not have a valid mod loaded and cannot be referenced as a moddable content owner");

            if (this.owningHost != null)
            {
                this.owningHost.OnModWillUnload -= OnHostWillUnload;
            }

            this.owningHost = owningHost;
            owningHost.OnModWillUnload += OnHostWillUnload;

            var result = provider.ReplaceActiveContentForComponent(targetComponent, content);

            if (result)
            {
                appliedMode = ModdableContentAppliedMode.Applied;
                moddedContent = content;
                Log.Message(this.content, "Applied moddable content '", assetName, "' for target component '", targetComponent, "' from loaded mod '", owningHost.CurrentMod.NameInfo, "'");
            }
            else
            {
                Log.Warning(this.content, "Failed to apply moddable content for target component '",
                  targetComponent, "'. The loaded mod has valid moddable content but the content provider could not apply the modded content. Check for target component and asset type mismatches and out of bounds asset array indexing");
            }

            return result;
        }

        public bool RevertModdableContent()
        {
            // Check if no content
            if (appliedMode == ModdableContentAppliedMode.NotApplied || appliedMode == ModdableContentAppliedMode.Reverted)
                return false;

            var result = provider.ReplaceActiveContentForComponent(targetComponent, initialContent);

            if (result)
            {
                appliedMode = ModdableContentAppliedMode.Reverted;
                var modName = owningHost != null && owningHost.IsModLoaded ?
                  $"'{owningHost.CurrentMod.NameInfo}' " : string.Empty;
                Log.Message(content, "Reverted moddable object content to default asset because the content owning mod ", modName, "is about to be unloaded");
            }
            else
            {
                Log.Warning(content, "Failed to revert moddable object content to its default asset! Modddable asset links may be broken when the mod is unloaded");
            }

            moddedContent = ModdableComponentContent.invalid;
            if (owningHost != null)
            {
                owningHost.OnModWillUnload -= OnHostWillUnload;
                owningHost = null;
            }

            return result;
        }

        private void OnHostWillUnload()
        {
        }

        private enum ModdableContentAppliedMode
        {
            NotApplied, Applied, Reverted
        }
    }
}
