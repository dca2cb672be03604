/*
 * A product (a purchase) of the My Maps list with the maps it holds.
 */
using System;
using System.Collections.Generic;

namespace OMN2.ViewModels.MyMaps
{
    public class ProductViewModel : BaseViewModel
    {
        private bool _isSelected;

        public ProductViewModel(string aProductName, List<MapViewModel> aMapViewModels)
        {
            DisplayInformation = aProductName;
            MapViewModels = aMapViewModels;
        }

        public List<MapViewModel> MapViewModels { get; }

        public string DisplayInformation { get; }

        public event Action<ProductViewModel> Selected;

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (SetProperty(ref _isSelected, value) && value)
                    Selected?.Invoke(this);
            }
        }
    }
}
