/*
 * Stored record of how a monster learns a move: a learn type (level, egg, machine or tutor), a
 * move index and three integer data slots.
 */
using BattleLib.Core.Interface;
using System;


namespace BattleLib.Core.Database
{
    [Serializable]
    public class LearningDefinition : IStorableObject
    {

        public string Id { get; set; }


        public LearnTypeEnum LearnType { get; set; }
        public int MoveIndex { get; set; }

        public int Data1 { get; set; }
        public int Data2 { get; set; }
        public int Data3 { get; set; }


        public enum LearnTypeEnum
        {
            ByLevel, Egg, Machine, Tutor
        }
    }
}
