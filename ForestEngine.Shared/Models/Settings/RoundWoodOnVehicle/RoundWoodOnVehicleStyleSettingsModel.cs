/*
 * Holds the drawing style: integer widths, a marker radius and eight colors for the separators,
 * the lower base, rails, sections and the area frame. Each Color property is excluded from XML and
 * paired with an int property that XmlSerializer writes under the Color's name, holding its ARGB
 * value. Every setter raises PropertyChanged with its own name. The int setters call the Color
 * setters, so they raise it too. Clone copies the eleven stored values into a new instance.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

namespace ForestEngine.Shared.Models.Settings.RoundWoodOnVehicle
{
    public class RoundWoodOnVehicleStyleSettingsModel : INotifyPropertyChanged, ICloneable
    {
        #region Public events

        public event PropertyChangedEventHandler? PropertyChanged;

        #endregion

        #region Methods

        public void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
        #endregion

        #region Properties

        /// <summary>
        /// Integer style values need no paired property, because XmlSerializer writes them
        /// directly. There is no range check, so zero or negative sizes are stored as given.
        /// </summary>
        public int SeparatorWidth
        {
            get { return _separatorWidth; }
            set
            {
                _separatorWidth = value;
                OnPropertyChanged();
            }
        }

        public int EditMarkerRadius
        {
            get { return _editMarkerRadius; }
            set
            {
                _editMarkerRadius = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Color has no public settable members for XmlSerializer to write, so this property is
        /// ignored and EvenStackSeparatorColorSerialized carries the value instead.
        /// </summary>
        [XmlIgnore]
        public Color EvenStackSeparatorColor
        {
            get { return _evenStackSeparatorColor; }
            set
            {
                _evenStackSeparatorColor = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Reads and writes the color as one 32-bit ARGB int, with alpha, red, green and blue
        /// packed by ToArgb. For example, Color.Red gives 0xFFFF0000, which is -65536 as a signed
        /// int. The element name matches the ignored Color property, so the XML shows
        /// EvenStackSeparatorColor holding that number.
        /// </summary>
        [XmlElement("EvenStackSeparatorColor")]
        public int EvenStackSeparatorColorSerialized
        {
            get
            {
                return this.EvenStackSeparatorColor.ToArgb();
            }
            set
            {
                // This goes through the Color setter, so deserializing raises PropertyChanged for
                // EvenStackSeparatorColor. Color.FromArgb returns an unnamed color. After a round
                // trip, == against Color.DodgerBlue is false even though ToArgb matches, so
                // compare colors with ToArgb.
                this.EvenStackSeparatorColor = Color.FromArgb(value);
            }
        }

        [XmlIgnore]
        public Color OddStackSeparatorColor
        {
            get { return _oddStackSeparatorColor; }
            set
            {
                _oddStackSeparatorColor = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Uses the same int mapping as EvenStackSeparatorColorSerialized, and each color pair
        /// below follows it unchanged.
        /// </summary>
        [XmlElement("OddStackSeparatorColor")]
        public int OddStackSeparatorColorSerialized
        {
            get
            {
                return this.OddStackSeparatorColor.ToArgb();
            }
            set
            {
                this.OddStackSeparatorColor = Color.FromArgb(value);
            }
        }

        [XmlIgnore]
        public Color LowerBaseColor
        {
            get { return _lowerBaseColor; }
            set
            {
                _lowerBaseColor = value;
                OnPropertyChanged();
            }
        }

        [XmlElement("LowerBaseColor")]
        public int LowerBaseColorSerialized
        {
            get
            {
                return this.LowerBaseColor.ToArgb();
            }
            set
            {
                this.LowerBaseColor = Color.FromArgb(value);
            }
        }

        [XmlIgnore]
        public Color ActiveSeparatorColor
        {
            get { return _activeSeparatorColor; }
            set
            {
                _activeSeparatorColor = value;
                OnPropertyChanged();
            }
        }

        [XmlElement("ActiveSeparatorColor")]
        public int ActiveSeparatorColorSerialized
        {
            get
            {
                return this.ActiveSeparatorColor.ToArgb();
            }
            set
            {
                this.ActiveSeparatorColor = Color.FromArgb(value);
            }
        }


        [XmlIgnore]
        public Color RailColor
        {
            get { return _railColor; }
            set
            {
                _railColor = value;
                OnPropertyChanged();
            }
        }

        [XmlElement("RailColor")]
        public int RailColorSerialized
        {
            get
            {
                return this.RailColor.ToArgb();
            }
            set
            {
                this.RailColor = Color.FromArgb(value);
            }
        }

        [XmlIgnore]
        public Color WidthSectionColor
        {
            get { return _widthSectionColor; }
            set
            {
                _widthSectionColor = value;
                OnPropertyChanged();
            }
        }

        [XmlElement("WidthSectionColor")]
        public int WidthSectionColorSerialized
        {
            get
            {
                return this.WidthSectionColor.ToArgb();
            }
            set
            {
                this.WidthSectionColor = Color.FromArgb(value);
            }
        }

        [XmlIgnore]
        public Color HeightSectionColor
        {
            get { return _heightSectionColor; }
            set
            {
                _heightSectionColor = value;
                OnPropertyChanged();
            }
        }
        [XmlElement("HeightSectionColor")]
        public int HeightSectionColorSerialized
        {
            get
            {
                return this.HeightSectionColor.ToArgb();
            }
            set
            {
                this.HeightSectionColor = Color.FromArgb(value);
            }
        }

        [XmlIgnore]
        public Color AreaFrameColor
        {
            get { return _areaFrameColor; }
            set
            {
                _areaFrameColor = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// As with the other pairs, if the XML has no such element the setter is never called, and
        /// the Red default from the field initializer stays in place.
        /// </summary>
        [XmlElement("AreaFrameColor")]
        public int AreaFrameColorSerialized
        {
            get
            {
                return this.AreaFrameColor.ToArgb();
            }
            set
            {
                this.AreaFrameColor = Color.FromArgb(value);
            }
        }


        public int SectionLineWidth
        {
            get { return _sectionLineWidth; }
            set
            {
                _sectionLineWidth = value;
                OnPropertyChanged();
            }
        }
        #endregion

        #region ICloneable implimentation
        /// <summary>
        /// Only the Colors and the ints are copied. The Serialized properties need no copy because
        /// they read from the Colors. Color is a struct, so each copied value is independent of the
        /// original.
        /// </summary>
        public object Clone()
        {
            return new RoundWoodOnVehicleStyleSettingsModel()
            {
                SeparatorWidth = SeparatorWidth,
                EditMarkerRadius = EditMarkerRadius,
                EvenStackSeparatorColor = EvenStackSeparatorColor,
                OddStackSeparatorColor = OddStackSeparatorColor,
                LowerBaseColor = LowerBaseColor,
                ActiveSeparatorColor = ActiveSeparatorColor,
                RailColor = RailColor,
                WidthSectionColor = WidthSectionColor,
                HeightSectionColor = HeightSectionColor,
                AreaFrameColor = AreaFrameColor,
                SectionLineWidth = SectionLineWidth
            };
        }
        #endregion

        #region Private Data

        /// <summary>
        /// Some defaults share a color: the lower base and height sections are both Blue, and the
        /// active separator and area frame are both Red.
        /// </summary>
        private int _separatorWidth = 5;
        private int _editMarkerRadius = 10;
        private Color _evenStackSeparatorColor = Color.DodgerBlue;
        private Color _oddStackSeparatorColor = Color.Lime;
        private Color _lowerBaseColor = Color.Blue;
        private Color _activeSeparatorColor = Color.Red;
        private Color _railColor = Color.Orange;
        private Color _widthSectionColor = Color.Green;
        private Color _heightSectionColor = Color.Blue;
        private Color _areaFrameColor = Color.Red;
        private int _sectionLineWidth = 1;

        #endregion
    }
}
