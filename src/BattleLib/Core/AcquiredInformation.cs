/*
 * One entry of a monster's trainer history: trainer id, acquisition time, an optional leave time
 * and a capture item icon number.
 */
using System;

namespace BattleLib.Core
{
    [Serializable]
    public class AcquiredInformation
    {
        public AcquiredInformation() { }

        public string TrainerID { get; set; }

        public DateTime AcquiredTime { get; set; }

        public DateTime? LeaveTime { get; set; }

        public int CaptureItemIcon { get; set; }
    }
}
