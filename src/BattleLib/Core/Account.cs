/*
 * Stored login record keyed by Id, holding credentials, an optional Google user id and a trainer
 * link, with checks for a set Id and a linked trainer.
 */
using System;
using BattleLib.Core.Interface;

namespace BattleLib.Core
{
    [Serializable]
    public class Account : IStorableObject
    {
        public const string KeyName = "Id";


        public string Id { get; set; }

        public string Username { get; set; }
        public string Password { get; set; }
        public string TrainerKey { get; set; }
        public string GoogleUserID { get; set; }

        public bool HasValidID()
        {
            // A null or empty Id fails.
            return !string.IsNullOrEmpty(Id);
        }

        /// <summary>
        /// Only null means no trainer; an empty TrainerKey still returns true.
        /// </summary>
        public bool HasTrainer()
        {
            return TrainerKey != null;
        }

        public override string ToString()
        {
            return "@" + GetType().Name + ";" + Username + "[ID=" + Id + "]";
        }

    }
}
