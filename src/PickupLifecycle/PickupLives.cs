/*
 * Records, per player, the remaining-life count at their latest death, and counts a death only
 * when that count drops. Allows and Stamp check pickup life values against it.
 */
using System;
using System.Collections.Generic;

namespace CyvoLio.PickupLifecycle
{
    internal sealed class PickupLives
    {
        readonly Dictionary<int, int> deaths = new Dictionary<int, int>();

        internal bool Died(int player, int remaining)
        {
            int previous;
            // For example, with 3 recorded, a report of 3 returns false and a report of 2 returns
            // true.
            if (deaths.TryGetValue(player, out previous) && remaining >= previous) return false;
            deaths[player] = remaining;
            return true;
        }

        internal bool Allows(int player, int grantedLife)
        {
            int death;
            // Players with no recorded death are always allowed. If the death is at 2, a grant of
            // 3 is refused.
            return !deaths.TryGetValue(player, out death) || grantedLife <= death;
        }

        internal int Stamp(int player, int currentLife)
        {
            int death;
            return deaths.TryGetValue(player, out death) ? Math.Min(death, currentLife) : currentLife;
        }

        internal void Clear() { deaths.Clear(); }
    }
}
