/*
 * Picks the WPF data template for a TBRepository list item: OwnerTemplate when its Ownership is
 * TBOWNER_ME, InviteeTemplate otherwise.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using tbmgr.Model;

namespace tbmgr.Common
{
    public class TBListTemplateSelector : DataTemplateSelector
    {
        public DataTemplate OwnerTemplate { get; set; }
        public DataTemplate InviteeTemplate { get; set; }

        public override DataTemplate SelectTemplate(Object item, DependencyObject container)
        {
            // A null item passes the cast but throws at the Ownership read; any item that is not a
            // TBRepository throws InvalidCastException.
            TBRepository tb = (TBRepository)item;

            if (tb.Ownership == TBOwnership.TBOWNER_ME)
            {
                return OwnerTemplate;
            }

            return InviteeTemplate;
        }
    }
}
