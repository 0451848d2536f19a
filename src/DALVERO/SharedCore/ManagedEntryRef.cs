using System;

namespace DALVERO.SharedCore
{
    /// <summary>
    /// A reference to a managed entry, such as a LocalizedStringEntry. The default refers to nothing
    /// and is invalid.
    /// </summary>
    [Serializable]
    public struct ManagedEntryRef
    {
        public object entry;

        public ManagedEntryRef(object entry)
        {
            this.entry = entry;
        }

        public bool IsValid
        {
            get { return entry != null; }
        }

        public T As<T>() where T : class
        {
            return entry as T;
        }
    }
}
