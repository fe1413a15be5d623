// Stand-in for NaughtyAttributes: the inspector attributes that the scripts carry; they do nothing
// at run time.
using System;

namespace NaughtyAttributes
{
    [AttributeUsage(AttributeTargets.Method)]
    public class ButtonAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class ShowNonSerializedFieldAttribute : Attribute { }
}
