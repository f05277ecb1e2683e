/*
 * A body module variant whose health bar is a MiniHealthBar, which loads the mini combat health
 * bar asset.
 */
using UnityEngine;

namespace units {
    public class MiniBodyModule : BodyModule {
        protected override HealthBar createHealthBar() {
            return new MiniHealthBar();
        }
    }

    public class MiniHealthBar : HealthBar {
        protected override string Asset {
            get {
                return "UI/Combat/HealthBar_Mini";
            }
        }
    }
}
