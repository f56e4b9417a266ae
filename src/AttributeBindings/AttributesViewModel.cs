/*
 * Holds attribute models for binding and raises PropertyChanged when the list itself is replaced;
 * adding to or changing items in the list raises nothing.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

using System.ComponentModel;
using meltaza.Models;

namespace AttributeBindings
{
    internal class AttributesViewModel: INotifyPropertyChanged
    {
        private List<AttributesModel> _attributes;
        /// <summary>
        /// Starts as an empty delegate, so raising it never needs a null check.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };
        public AttributesViewModel()
        {
        }

        public List<AttributesModel> Attributes
        {
            get
            {
                return _attributes;
            }
            set
            {
                _attributes = value;
                PropertyChanged(this, new PropertyChangedEventArgs("Attributes"));
            }
        }
    }
}
