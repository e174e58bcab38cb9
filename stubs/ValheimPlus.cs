// Stand-in for the V+ building mod's editing mode: moving the piece it points at.
using System.Runtime.CompilerServices;
using UnityEngine;

namespace ValheimPlus
{
    public static class AEM
    {
        public static Piece HitPiece;

        // Moves HitPiece by copying its GameObject with Unity's Instantiate. Not inlined, so that
        // callers run the patched method.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void listenToHotKeysAndDoWork()
        {
            GameObject.Instantiate(HitPiece.gameObject);
        }
    }
}
