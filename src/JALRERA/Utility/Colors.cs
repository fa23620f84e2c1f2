/*
 * The game's own colours for texts, outlines and ranks.
 */
using UnityEngine;

namespace JALRERA.Utility
{
    public static class Colors
    {
        public static readonly Color lightYellow = new Color(1f, 1f, 0.63f);
        public static readonly Color silver = new Color(0.75f, 0.75f, 0.75f);
        public static readonly Color bronze = new Color(0.8f, 0.5f, 0.2f);
        public static readonly Color pink = new Color(1f, 0.41f, 0.71f);
    }
}
