/*
 * Shows one dot per item of a Panorama and colours the dot of the selected item. Setting
 * TargetPanorama moves the SelectionChanged subscription from the old panorama to the new one,
 * rebuilds the dots from its item count and selects the first. Each later selection change
 * repaints just the old dot and the new dot.
 */
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Microsoft.Phone.Controls;

namespace LightsUp
{
    public partial class PageIndices : UserControl
    {
        private Panorama _TargetPanorama;
        public Panorama TargetPanorama
        {
            get
            {
                return _TargetPanorama;
            }
            set
            {
                // Assigning the same panorama again does nothing; the old panorama is unsubscribed
                // so that it no longer drives these dots.
                if (_TargetPanorama != value)
                {
                    if (_TargetPanorama != null)
                    {
                        _TargetPanorama.SelectionChanged -= _TargetPanorama_SelectionChanged;
                    }

                    _TargetPanorama = value;

                    if (_TargetPanorama != null)
                    {
                        // PageCount is set before SelectedIndex, because selecting indexes into
                        // the dots it builds. If the count is unchanged, the dots are kept, and
                        // setting SelectedIndex to 0 moves the highlight from the previous dot.
                        PageCount = _TargetPanorama.Items.Count;

                        SelectedIndex = 0;
                        _TargetPanorama.SelectionChanged += _TargetPanorama_SelectionChanged;
                    }
                }
            }
        }

        void _TargetPanorama_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Mirrors the panorama's selected index into the dots.
            SelectedIndex = (sender as Panorama).SelectedIndex;
        }

        #region Members/Properties

        /// <summary>
        /// Opaque brushes for the selected and unselected dots, shared by all dots.
        /// </summary>
        private SolidColorBrush SelectedColor = new SolidColorBrush(Color.FromArgb(255, 238, 189, 28));
        private SolidColorBrush NormalColor = new SolidColorBrush(Color.FromArgb(255, 128, 128, 128));

        private int _PageCount = 0;
        /// <summary>
        /// Any change clears and rebuilds every dot, none selected. Each dot takes 36 px: 20 px
        /// plus an 8 px margin on each side.
        /// </summary>
        private int PageCount
        {
            get
            {
                return _PageCount;
            }
            set
            {
                if (_PageCount != value)
                {
                    _PageCount = value;

                    dotsPanel.Children.Clear();
                    // Reset to -1 because the old dots are gone, so the next SelectedIndex set
                    // does not try to repaint a removed dot.
                    _SelectedIndex = -1;
                    for (int i = 0; i < _PageCount; i++)
                    {
                        Ellipse dot = new Ellipse
                        {
                            Width = 20,
                            Height = 20,
                            Margin = new System.Windows.Thickness(8),
                            Fill = NormalColor
                        };

                        dotsPanel.Children.Add(dot);
                    }
                }
            }
        }

        private int _SelectedIndex = -1;
        public int SelectedIndex
        {
            get
            {
                return _SelectedIndex;
            }
            private set
            {
                // Only a changed value repaints anything: the previously selected dot, if any,
                // returns to NormalColor before the new one takes SelectedColor. The index must
                // lie within the dots built by PageCount.
                if (_SelectedIndex != value)
                {
                    if (_SelectedIndex > -1)
                    {
                        Ellipse preDot = (Ellipse)dotsPanel.Children[_SelectedIndex];
                        preDot.Fill = NormalColor;
                    }

                    _SelectedIndex = value;

                    Ellipse dot = (Ellipse)dotsPanel.Children[_SelectedIndex];
                    dot.Fill = SelectedColor;
                }
            }
        }

        #endregion

        #region Ctor

        public PageIndices()
        {
            InitializeComponent();
        }

        #endregion
    }
}
