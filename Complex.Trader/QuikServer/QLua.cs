/*
 * Holds a native Lua state pointer passed in at construction.
 */
using System;

namespace Complex.Trader {
    public class QLua {
        private IntPtr luaState;
        public QLua(IntPtr luaState) {
            this.luaState = luaState;
        }
    }

}
