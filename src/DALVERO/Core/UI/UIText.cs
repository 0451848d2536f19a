using DALVERO.SharedCore;
using UnityEngine.UI;

namespace DALVERO.Core.UI
{
    /// <summary>
    /// A Text that shows localized strings. A missing entry leaves it empty.
    /// </summary>
    public class UIText : Text
    {
        public void SetLocalizedText(ManagedEntryRef entryRef)
        {
            SetLocalizedText(entryRef.As<LocalizedStringEntry>());
        }

        public void SetLocalizedText(LocalizedStringEntry entry)
        {
            text = entry == null ? null : entry.GetLocalizedString();
        }
    }
}
