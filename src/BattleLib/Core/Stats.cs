/*
 * Holds one creature's hit points, base stats and in-battle modifiers, and computes effective
 * battle stats from them. For each of the five stats, GetBattleStat combines a base value, a stage
 * converted to a multiplier by GetStageModifier, a float multiplier and a flat constant, and the
 * Attack through Speed getters call it by name. The computed stats and the evasion, accuracy and
 * critical-hit rates are marked JsonIgnore, so Newtonsoft.Json round-trips only the stored inputs.
 * ResetStage clears stages and restores the rate defaults, while CopyFrom copies the persistent
 * numbers from another instance.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace BattleLib.Core {
    [Serializable]
    public class Stats {

        public Stats() {
        }

        /// <summary>
        /// Stage counters per stat start at 0, and GetStageModifier turns them into multipliers.
        /// The setters store any value, and MIN_STAGE and MAX_STAGE are not applied anywhere inside
        /// this class.
        /// </summary>
        private int stageAttack = 0;
        private int stageDefense = 0;
        private int stageSpecialAttack = 0;
        private int stageSpecialDefense = 0;
        private int stageSpeed = 0;

        /// <summary>
        /// Flat amounts added after the stage and multiplier steps in GetBattleStat, so they are
        /// never scaled.
        /// </summary>
        private int constAttack = 0;
        private int constDefense = 0;
        private int constSpecialAttack = 0;
        private int constSpecialDefense = 0;
        private int constSpeed = 0;

        private int maxhp = 1;
        private int hp = 1;

        /// <summary>
        /// Stored base values, exposed as BaseAttack and the like. The unprefixed Attack and
        /// similar getters return computed values instead.
        /// </summary>
        private int attack = 1;
        private int defense = 1;
        private int special_attack = 1;
        private int special_defense = 1;
        private int speed = 1;

        private int catchRate = 64;

        /// <summary>
        /// Float multipliers applied after the staged value is floored. They start at 1.0, so they
        /// have no effect until set.
        /// </summary>
        private float mulAttack = 1.0f;
        private float mulDefense = 1.0f;
        private float mulSpecialAttack = 1.0f;
        private float mulSpecialDefense = 1.0f;
        private float mulSpeed = 1.0f;

        private float battleEvasion = 1.0f;
        private float battleAccurancy = 1.0f;
        /// <summary>
        /// The critical-hit ratio defaults to 1/16, which is 0.0625, and ResetStage restores the
        /// same value.
        /// </summary>
        private float battleCriticalHitRatio = (1.0f / 16);
        
        public const int MAX_STAGE = 6;
        public const int MIN_STAGE = -6;

        public int Maxhp {
            get {
                return maxhp;
            }

            set {
                maxhp = value;
            }
        }

        public int Hp {
            get {
                return hp;
            }

            // Negative values are stored as 0, but nothing here caps HP at Maxhp; only CureFor
            // applies that upper bound.
            set {
                hp = value;
                if (hp < 0) {
                    hp = 0;
                }
            }
        }

        public int BaseAttack {
            get {
                return attack;
            }

            set {
                attack = value;
            }
        }

        public int BaseDefense {
            get {
                return defense;
            }

            set {
                defense = value;
            }
        }

        public int BaseSpecialAttack {
            get {
                return special_attack;
            }

            set {
                special_attack = value;
            }
        }

        public int BaseSpecialDefense {
            get {
                return special_defense;
            }

            set {
                special_defense = value;
            }
        }

        public int BaseSpeed {
            get {
                return speed;
            }

            set {
                speed = value;
            }
        }

        public int CatchRate {
            get { return catchRate; }
            set { catchRate = value; }
        }

        public int StageAttack {
            get {
                return stageAttack;
            }

            set {
                stageAttack = value;
            }
        }

        public int StageDefense {
            get {
                return stageDefense;
            }

            set {
                stageDefense = value;
            }
        }

        public int StageSpecialAttack {
            get {
                return stageSpecialAttack;
            }

            set {
                stageSpecialAttack = value;
            }
        }

        public int StageSpecialDefense {
            get {
                return stageSpecialDefense;
            }

            set {
                stageSpecialDefense = value;
            }
        }

        public int StageSpeed {
            get {
                return stageSpeed;
            }

            set {
                stageSpeed = value;
            }
        }

        public float MultiplierAttack {
            get { return mulAttack; }
            set { mulAttack = value; }
        }
        public float MultiplierDefense { get { return mulDefense; } set { mulDefense = value; } }
        public float MultiplierSpecialAttack {
            get { return mulSpecialAttack; }
            set { mulSpecialAttack = value; }
        }
        public float MultiplierSpecialDefense { get { return mulSpecialDefense; } set { mulSpecialDefense = value; } }
        public float MultiplierSpeed { get { return mulSpeed; } set { mulSpeed = value; } }

        public int ConstantAttack {
            get {
                return constAttack;
            }

            set {
                constAttack = value;
            }
        }

        public int ConstantDefense {
            get {
                return constDefense;
            }

            set {
                constDefense = value;
            }
        }

        public int ConstantSpecialAttack {
            get {
                return constSpecialAttack;
            }

            set {
                constSpecialAttack = value;
            }
        }

        public int ConstantSpecialDefense {
            get {
                return constSpecialDefense;
            }

            set {
                constSpecialDefense = value;
            }
        }

        public int ConstantSpeed {
            get {
                return constSpeed;
            }

            set {
                constSpeed = value;
            }
        }

        /// <summary>
        /// JsonIgnore keeps the computed stats out of Newtonsoft.Json output, since they are
        /// derived from the serialized base, stage, multiplier and constant values.
        /// </summary>
        [JsonIgnore]
        public int Attack {
            get {
                return GetBattleStat("Attack");
            }
        }

        [JsonIgnore]
        public int Defense {
            get {
                return GetBattleStat("Defense");
            }
        }

        [JsonIgnore]
        public int SpecialAttack {
            get {
                return GetBattleStat("SpecialAttack");
            }
        }

        [JsonIgnore]
        public int SpecialDefense {
            get {
                return GetBattleStat("SpecialDefense");
            }
        }

        [JsonIgnore]
        public int Speed {
            get {
                return GetBattleStat("Speed");
            }
        }

        /// <summary>
        /// The battle rates are also JsonIgnore, so a deserialized instance gets the field defaults
        /// of 1.0, 1.0 and 1/16.
        /// </summary>
        [JsonIgnore]
        public float Evasion {
            get {
                return battleEvasion;
            }

            set {
                battleEvasion = value;
            }
        }

        [JsonIgnore]
        public float Accurancy {
            get {
                return battleAccurancy;
            }

            set {
                battleAccurancy = value;
            }
        }

        [JsonIgnore]
        public float CriticalHit {
            get {
                return battleCriticalHitRatio;
            }

            set {
                battleCriticalHitRatio = value;
            }
        }
        
        /// <summary>
        /// BaseExperience is excluded from JSON too, so it comes back as 0 after a round trip,
        /// although CopyFrom does copy it.
        /// </summary>
        [JsonIgnore]
        public int BaseExperience {
            get;
            set;
        }

        public bool Locked { get; set; }

        public Nature Nature { get; set; }

        /// <summary>
        /// Computes a stat as floor(base × stage modifier) × multiplier, truncated to int, plus the
        /// constant. The Base and plain names both give this computed value. Example: BaseAttack
        /// 100 with StageAttack -1 gives 100 × 0.667 = 66.67, which is floored to 66. Times
        /// mulAttack 1.5 that is 99, and adding ConstantAttack 5 gives 104. Evasion, Accurancy and
        /// CriticalHit return their rate × 100 truncated, so 1/16 becomes 6.
        /// </summary>
        public int GetBattleStat(string StatName) {
            switch (StatName) {
                case "BaseAttack":
                case "Attack":
                    return (int)(Math.Floor(BaseAttack * GetStageModifier(StageAttack)) * mulAttack) + ConstantAttack;

                case "BaseDefense":
                case "Defense":
                    return (int)(Math.Floor(BaseDefense * GetStageModifier(StageDefense)) * mulDefense) + ConstantDefense;

                case "BaseSpecialAttack":
                case "SpecialAttack":
                    return (int)(Math.Floor(BaseSpecialAttack * GetStageModifier(StageSpecialAttack)) * mulSpecialAttack) + ConstantSpecialAttack;

                case "BaseSpecialDefense":
                case "SpecialDefense":
                    return (int)(Math.Floor(BaseSpecialDefense * GetStageModifier(StageSpecialDefense)) * mulSpecialDefense) + ConstantSpecialDefense;

                case "BaseSpeed":
                case "Speed":
                    return (int)(Math.Floor(BaseSpeed * GetStageModifier(StageSpeed)) * mulSpeed) + ConstantSpeed;

                case "Evasion":
                    return (int)(Evasion * 100);
                case "Accurancy":
                    return (int)(Accurancy * 100);

                case "CriticalHit":
                    return (int)(CriticalHit * 100);
            }
            // Names that match no case, including any that differ only in casing, fall through to
            // 0 rather than throwing.
            return 0;
        }

        /// <summary>
        /// Positive stages give (stage + 2) / 2 and negative ones give 2 / (|stage| + 2). So +2
        /// gives 2.0, +6 gives 4.0, -2 gives 0.5 and -6 gives 0.25.
        /// </summary>
        private static float GetStageModifier(int Value) {
            if (Value == 0)
                return 1;
            if (Value > 0)
                return (Value + 2.0f) / 2;
            else
                return 2.0f / (Math.Abs(Value) + 2.0f);
        }

        private static Dictionary<string, int> sb;

        /// <summary>
        /// Adds Value to the hp field directly and caps the result at maxhp. Because it skips the
        /// Hp setter, the zero floor is not applied to a negative Value.
        /// </summary>
        public void CureFor(int Value) {
            hp += Value;
            if (hp > maxhp) {
                hp = maxhp;
            }
        }

        /// <summary>
        /// Returns all five stages to 0 and the evasion, accuracy and critical-hit rates to their
        /// defaults. Multipliers and constants keep their values.
        /// </summary>
        public void ResetStage() {
            StageAttack = 0;
            StageDefense = 0;
            StageSpecialAttack = 0;
            StageSpecialDefense = 0;
            StageSpeed = 0;

            Evasion = 1.0f;
            Accurancy = 1.0f;
            CriticalHit = (float)1/16;
        }

        /// <summary>
        /// Copies max HP, HP, the five base stats, catch rate and base experience. Stages,
        /// multipliers, constants, battle rates, Locked and Nature stay as they were on this
        /// instance. Source must not be null.
        /// </summary>
        public void CopyFrom(Stats Source) {
            Maxhp = Source.Maxhp;
            Hp = Source.Hp;
            BaseAttack = Source.BaseAttack;
            BaseDefense = Source.BaseDefense;
            BaseSpecialAttack = Source.BaseSpecialAttack;
            BaseSpecialDefense = Source.BaseSpecialDefense;
            BaseDefense = Source.BaseDefense;
            BaseSpeed = Source.BaseSpeed;
            CatchRate = Source.CatchRate;
            BaseExperience = Source.BaseExperience;
        }
    }
}
