// Stand-in for the Unity engine's script attributes (UnityEngine): only the ones this project uses.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed partial class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed partial class RequireComponent : Attribute
    {
        public Type ComponentType;

        public RequireComponent(Type requiredComponent)
        {
            ComponentType = requiredComponent;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed partial class CreateAssetMenuAttribute : Attribute
    {
        public string menuName { get; set; }
        public string fileName { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed partial class ExecuteInEditMode : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public abstract partial class PropertyAttribute : Attribute
    {
    }

    public partial class HeaderAttribute : PropertyAttribute
    {
        /// <summary>
        /// The text is dropped, unlike Unity's HeaderAttribute, which keeps it in a header field;
        /// Range and Space below drop their values too.
        /// </summary>
        public HeaderAttribute(string header)
        {
        }
    }

    public partial class RangeAttribute : PropertyAttribute
    {
        public RangeAttribute(float min, float max)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public partial class SpaceAttribute : PropertyAttribute
    {
        public SpaceAttribute(float height = 8f)
        {
        }
    }
}
