/*
 * Builds the two collections a lung-model UI binds to: ApplicationTile entries for a tile view and
 * TabItem elements for a tab view. Both wrap the same three controls (compartment selector,
 * resistance, compliance), created from a single LungModelHandler. Until Populate runs, Tiles and
 * Elements are null. Populate fills the private lists and then raises PropertyChanged for both
 * properties so bindings refresh.
 */
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Plugin_ASLLungModel
{
    // class with ApplicationTile list as DataContext for TileView  
    class TileViewViewModel : INotifyPropertyChanged
    {
        #region INotifyPropertyChanged Implementation  

        // implementing INotifyPropertyChanged interface  
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Checks for subscribers first, so raising the event with no listeners does nothing
        /// instead of throwing a NullReferenceException.
        /// </summary>
        private void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, e);
        }

        #endregion

        #region Public Members

        private List<ApplicationTile> _tiles;

        public List<ApplicationTile> Tiles
        {
            get { return _tiles; }
            // Raises Tiles on every assignment, even when the same list is assigned again. List<T>
            // sends no change notices itself, so replacing the list is how bound views learn of
            // new content.
            set
            {
                _tiles = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Tiles"));
            }
        }

        List<UIElement> _elements;
        public List<UIElement> Elements
        {
            get { return _elements; }
            // Same pattern as Tiles: the list reference is swapped and Elements is announced.
            set
            {
                _elements = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Elements"));
            }
        }
        #endregion
        #region Private Members
        /// <summary>
        /// Builds both lists from one handler. The backing fields are filled directly, so no notice
        /// fires while the lists are half built; the two calls at the end then announce both lists
        /// once. Lists from an earlier call are replaced, not appended to.
        /// </summary>
        public void Populate(LungModelHandler Handler)
        {
            _elements = new List<UIElement>();
            _tiles = new List<ApplicationTile>();

            #region CompSelect
            // Each view control is created once and used as both the tile's minimized and
            // maximized content, and further down as a tab's content.
            var NewCompSelect = new CompartementSelector(Handler);

            _tiles.Add(new ApplicationTile
            {
                CanSlide = true,
                MaxView = new MaxView(),
                MinView = new MinView(),
                MinViewContent = NewCompSelect,
                MaxViewContent = NewCompSelect,
                Name = "Lung Model:"
            });
                ListParamsView CompScreen = new ListParamsView();
                Binding CompBinding = new Binding
                {
                    Source = Handler,
                    Path = new PropertyPath("ActiveResistances"),
                    Mode = BindingMode.OneWay,
                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                };
                BindingOperations.SetBinding(CompScreen, ListParamsView.ItemsSourceProperty, CompBinding);
            #endregion
            #region Resistance
            var NewResistance = new ResistanceView(Handler);

            _tiles.Add(new ApplicationTile
            {
                CanSlide = true,
                MaxView = new MaxView(),
                MinView = new MinView(),
                MinViewContent = NewResistance,
                MaxViewContent = NewResistance,
                Name = "Resistance:"
            });

            ListParamsView ResScreen = new ListParamsView();
            Binding ResBinding = new Binding
            {
                Source = Handler,
                Path = new PropertyPath("ActiveCompliances"),
                Mode = BindingMode.OneWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };
            BindingOperations.SetBinding(ResScreen, ListParamsView.ItemsSourceProperty, ResBinding);
            #endregion
            #region Compliance
            var NewCompliance = new ComplianceView(Handler);

            _tiles.Add(new ApplicationTile
            {
                CanSlide = true,
                MaxView = new MaxView(),
                MinView = new MinView(),
                MinViewContent = NewCompliance,
                MaxViewContent = NewCompliance,
                Name = "Compliance:"
            });
            #endregion

            // The tabs follow the same order as the tiles: compartment settings, resistance,
            // compliance.
            TabItem CompScreenTab = new TabItem();
            CompScreenTab.Content = NewCompSelect;
            CompScreenTab.Header = "Compartment Settings";

            TabItem ResScreenTab = new TabItem();
            ResScreenTab.Content = NewResistance;
            ResScreenTab.Header = "Resistance";

            TabItem ComplScreenTab = new TabItem();
            ComplScreenTab.Content = NewCompliance;
            ComplScreenTab.Header = "Compliance";

            _elements.Add(CompScreenTab);
            _elements.Add(ResScreenTab);
            _elements.Add(ComplScreenTab);
            OnPropertyChanged(new PropertyChangedEventArgs("Tiles"));
            OnPropertyChanged(new PropertyChangedEventArgs("Elements"));
        }
        #endregion

    }
}
