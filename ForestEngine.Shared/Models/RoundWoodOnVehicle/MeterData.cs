using System;
using System.Xml;
using System.Xml.Serialization;


namespace ForestEngine.Shared.Models.RoundWoodOnVehicle
{
    /// <summary>
    /// Корневой элемент разметки
    /// </summary>
    public class MeterData
    {
        /// <summary>
        /// Параметры уровня разметки
        /// </summary>
        public MeterInfo MeterInfo { get; set; }

        /// <summary>
        /// Пачки
        /// </summary>
        public Packs Packs { get; set; }

        /// <summary>
        /// Рейки
        /// </summary>
        public Rails Rails { get; set; }

        /// <summary>
        /// All sections are created up front, so callers and the serializer never see a null
        /// section.
        /// </summary>
        public MeterData()
        {
            this.MeterInfo = new MeterInfo();
            this.Packs = new Packs();
            this.Rails = new Rails();
        }
    }

    /// <summary>
    /// Параметры уровня разметки
    /// </summary>
    public class MeterInfo : ICloneable
    {
        /// <summary>
        /// Имя разметчика
        /// </summary>
        [XmlAttribute(AttributeName = "user")]
        public string Login { get; set; }

        /// <summary>
        /// Используемые ручные действия
        /// </summary>
        public ManualActions ManualActions { get; set; }

        /// <summary>
        /// Login defaults to an empty string rather than null. It is written as the "user" XML
        /// attribute.
        /// </summary>
        public MeterInfo()
        {
            this.Login = "";
            this.ManualActions = new ManualActions();
        }

        /// <summary>
        /// Deep copy that clones ManualActions as well. It throws if ManualActions was set to null.
        /// </summary>
        public object Clone()
        {
            return new MeterInfo()
            {
                Login = this.Login,
                ManualActions = (ManualActions)this.ManualActions.Clone()
            };
        }
    }
}
