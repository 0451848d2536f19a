using System;

namespace DALVERO.SharedCore.Attributes
{
    /// <summary>
    /// The type of entry that a reference field must point at.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class RequireTypeAttribute : Attribute
    {
        public readonly Type type;

        public RequireTypeAttribute(Type type)
        {
            this.type = type;
        }
    }

    /// <summary>
    /// Shows a button in the inspector that runs the named method of the component.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class InspectorButtonAttribute : Attribute
    {
        public readonly string methodName;
        public readonly string label;
        public readonly bool runInEditMode;

        /// <summary>
        /// Marks the object changed after the method runs, so the editor saves it.
        /// </summary>
        public bool DirtyObject;

        public InspectorButtonAttribute(string methodName, string label, bool runInEditMode)
        {
            this.methodName = methodName;
            this.label = label;
            this.runInEditMode = runInEditMode;
        }
    }
}
