/*
 * Plain client-side move description with name, PP, target type, power, accuracy, description and
 * Move category. Types holds two slots, each pairing a type name with a colour string, and both
 * are null until assigned.
 */
using BattleLib.Core;
using System;
using UnityEngine;

public class MoveDescriptor
{
    public string DisplayName
    {
        get;
        set;
    }
    public Int32 PP
    {
        get;
        set;
    }
    public Int32 PPMax
    {
        get;
        set;
    }
    public byte TargetType;
    public Int32 Power
    {
        get;
        set;
    }
    public float Accurancy
    {
        get;
        set;
    }
    public string Description
    {
        get;
        set;
    }


    public Move.CategoryEnum Category
    {
        get;
        set;
    }
    public TypeDescriptor[] Types = new TypeDescriptor[2];
    public class TypeDescriptor
    {
        public string Name;
        public string Color;
    }
}
