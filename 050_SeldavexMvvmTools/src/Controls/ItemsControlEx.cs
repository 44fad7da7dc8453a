/*
 * When AlwaysUseTemplate is true, every item gets a generated container, even items that are UI
 * elements themselves.
 */
using System.Windows.Controls;

namespace Seldavex.MvvmTools.Controls
{
    public class ItemsControlEx : ItemsControl
    {
        public bool AlwaysUseTemplate { get; set; }

        /// <inheritdoc />
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return !(AlwaysUseTemplate) && base.IsItemItsOwnContainerOverride(item);
        }
    }
}
