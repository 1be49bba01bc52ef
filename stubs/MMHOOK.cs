// Stand-in for MMHOOK's On.* hook events. A hook gets the original method as orig and runs around
// it; the hook added last runs outermost, as with MonoMod's hooks.
using System;

namespace On.EntityStates
{
    public static class GenericCharacterMain
    {
        public delegate void orig_ProcessJump(global::EntityStates.GenericCharacterMain self);
        public delegate void hook_ProcessJump(orig_ProcessJump orig, global::EntityStates.GenericCharacterMain self);

        public static event hook_ProcessJump ProcessJump;

        /// <summary>
        /// Reset clears every hook at once, which real MMHOOK events have no call for; there each
        /// hook is taken off with -=.
        /// </summary>
        internal static void Reset() => ProcessJump = null;

        internal static void Invoke(global::EntityStates.GenericCharacterMain self)
        {
            orig_ProcessJump call = state => state.OrigProcessJump();
            foreach (hook_ProcessJump hook in ProcessJump?.GetInvocationList() ?? Array.Empty<Delegate>())
            {
                orig_ProcessJump inner = call;
                call = state => hook(inner, state);
            }
            call(self);
        }
    }
}

namespace On.EntityStates.Gup
{
    public static class BaseSplitDeath
    {
        public delegate void orig_OnEnter(global::EntityStates.Gup.BaseSplitDeath self);
        public delegate void hook_OnEnter(orig_OnEnter orig, global::EntityStates.Gup.BaseSplitDeath self);

        public static event hook_OnEnter OnEnter;

        internal static void Reset() => OnEnter = null;

        internal static void Invoke(global::EntityStates.Gup.BaseSplitDeath self)
        {
            orig_OnEnter call = state => state.OrigOnEnter();
            foreach (hook_OnEnter hook in OnEnter?.GetInvocationList() ?? Array.Empty<Delegate>())
            {
                orig_OnEnter inner = call;
                call = state => hook(inner, state);
            }
            call(self);
        }
    }
}
