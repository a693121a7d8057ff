/*
 * Trainer profile reply and profile edit request. The reply gathers identity, level and experience
 * figures, class slots with current and available classes, element mastery, squad, sprites, badges
 * and group data. The edit request lets the client change the picture, classes, overworld sprite
 * and name.
 */
using System;
using BattleLib.Core;
using System.Collections.Generic;
using BattleLib.Protocol.Game;

namespace BattleLib.Protocol.UserIdentity
{
    [Serializable]
    public class TrainerProfileResponse
    {
        public string Id { get; set; }
        public bool IsRealPlayer { get; set; }

        public string Name { get; set; }

        public string InternalName { get; set; }

        public int Level { get; set; }

        public long TotalExp { get; set; }

        /// <summary>
        /// These two are public fields, not properties. Newtonsoft still serializes them, but
        /// reflection code that reads only properties skips them.
        /// </summary>
        public long TotalExpToNextLevel;
        public long TotalExpToActualLevel;

        public int AvaibleClassesSlots { get; set; }

        public List<TrainerClassDefinition> Classes { get; set; }

        public List<TrainerClassDefinition> AvaiblesClass { get; set; }

        public ElementMastery Mastery { get; set; }

        /// <summary>
        /// Sex is a single char here, while StarterRequest carries it as a string.
        /// </summary>
        public char Sex { get; set; }

        public string Email { get; set; }

        public List<Monster> Squad { get; set; }

        public string ProfilePic { get; set; }

        public string OverworldSprite { get; set; }

        public List<String> AvaiblesSprite { get; set; }

        public List<Badge> Badges { get; set; }

        public string GroupId { get; set; }
        public string GroupName { get; set; }
        public string GroupColor { get; set; }

        public int ControlLevel { get; set; }
    }

    [Serializable]
    public class TrainerProfileEditRequest
    {
        public string ProfilePicture { get; set; }
        /// <summary>
        /// An array of class names lets a trainer ask for several classes in one edit.
        /// </summary>
        public string[] TrainerClass { get; set; }
        public string OverworldSprite { get; set; }

        public string Name { get; set; }
    }
}
