// Stand-in for Unity's UnityEngine.ScriptableObject: a data asset; CreateInstance fills its serialized fields and calls Awake and OnEnable.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        internal static readonly List<ScriptableObject> s_Live = new List<ScriptableObject>();

        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        /// <summary>
        /// With placeholders on, every unset engine-object field of the new asset gets a blank
        /// object named after the field, while Unity's CreateInstance leaves such references null.
        /// </summary>
        public static ScriptableObject CreateInstance(Type type) => Create(type, true);

        internal static ScriptableObject Create(Type type, bool fillPlaceholders)
        {
            EngineLoop.EnsureContext();
            var instance = (ScriptableObject)Activator.CreateInstance(type, true);
            instance.name = "";
            SerializedFields.Fill(instance, fillPlaceholders);
            s_Live.Add(instance);
            EngineLoop.SendMessage(instance, "Awake");
            EngineLoop.SendMessage(instance, "OnEnable");
            return instance;
        }

        internal override void DestroyNow()
        {
            if (m_Destroyed) return;
            EngineLoop.SendMessage(this, "OnDisable");
            EngineLoop.SendMessage(this, "OnDestroy");
            base.DestroyNow();
            s_Live.Remove(this);
        }
    }
}
