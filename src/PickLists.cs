using System.Collections.Generic;
using Act.Framework;
using Act.Framework.PickLists;

namespace IxviVex
{
    public class PickLists
    {
        private ActLibrary ac;
        private ActFramework actfwk;

        public PickLists(ActLibrary actLibrary)
        {
            ac = actLibrary;
            actfwk = ac.actfwk;
        }

        /// <summary>
        /// Returns the pick list of that name. When it does not exist and create is set, it is made
        /// with the description and items given; otherwise null is returned.
        /// </summary>
        public PickList getPickList(string name, bool create, string description = null, List<PickListItem> items = null)
        {
            PickList pl = actfwk.PickLists.GetPickList(name);
            if (pl == null && create)
            {
                pl = actfwk.PickLists.CreatePickList(name, description ?? string.Empty);
                if (items != null)
                    foreach (PickListItem item in items)
                        pl.Items.Add(item);
            }
            return pl;
        }
    }
}
