// Stand-in for Unity's UnityEngine.LayerMask: a bit mask of layers; layer names are Unity's built-in ones plus the game's.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        [SerializeField]
        private int m_Mask;

        // The engine's built-in layers (0-5); the project's own layers (its tag manager settings are not here) take the
        // free user layers from 8 up, in the order their names are first asked for.
        private static readonly string[] s_LayerNames = new string[32];

        static LayerMask()
        {
            s_LayerNames[0] = "Default";
            s_LayerNames[1] = "TransparentFX";
            s_LayerNames[2] = "Ignore Raycast";
            s_LayerNames[4] = "Water";
            s_LayerNames[5] = "UI";
        }

        public int value { get => m_Mask; set => m_Mask = value; }

        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };


        public static int NameToLayer(string layerName)
        {
            int layer = Array.IndexOf(s_LayerNames, layerName);
            if (layer >= 0 || string.IsNullOrEmpty(layerName)) return layer;
            layer = Array.IndexOf(s_LayerNames, null, 8);
            if (layer >= 0) s_LayerNames[layer] = layerName;
            return layer;
        }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string name in layerNames)
            {
                int layer = NameToLayer(name);
                if (layer >= 0) mask |= 1 << layer;
            }
            return mask;
        }
    }
}
