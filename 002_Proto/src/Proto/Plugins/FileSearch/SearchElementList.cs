/*
 * Element list that calls FirstElementAdded when an AddElement call leaves it holding exactly one
 * element.
 */
using Proto.Core.Controls;
using System;

namespace Proto.Plugins.FileSearch {
    class SearchElementList : ElementList {
        public override void AddElement(ListElement l) {
            base.AddElement(l);
            if (FirstElementAdded != null && elements.Count == 1)
                FirstElementAdded();
        }
        public Action FirstElementAdded;
    }
}
