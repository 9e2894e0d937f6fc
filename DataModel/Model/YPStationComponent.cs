/*
 * Models a station's screens as a tree of components. YPStationImage holds the screens for one
 * station number and names its main screen. Each screen is itself a component that holds child
 * components and a list of image values without duplicates. A component keeps its type, index,
 * string properties, references and base address, and YPTextReference ties a text label to a bit
 * value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace DataModel.Model
{
	[DataContract]
	public class YPStationComponent : Base
	{
		[DataMember]
	    public string Type { get; set; }
		[DataMember]
		public int Index { get; set; }
		[DataMember]
	    public Dictionary<string, string> Properties { get; set; }
		[DataMember]
		public List<YPReference> References { get; set; }
		[DataMember]
		public YPAddress BaseAddress { get; set; }

		/// <summary>
		/// this() runs first, so Properties and References exist before type and index are set.
		/// </summary>
		public YPStationComponent(string type, int index) : this()
		{
		    Type = type;
		    Index = index;
		}

	    public YPStationComponent()
	    {
	        Properties = new Dictionary<string, string>();
            References = new List<YPReference>();
	    }


		/// <summary>
		/// The "{0}" format turns the value into text, with null becoming an empty string. Adding a
		/// name that is already present throws an ArgumentException from Dictionary.Add.
		/// </summary>
		public void AddProperty(string name, object value)
		{
			Properties.Add(name, String.Format("{0}", value));
		}

		public void AddReference(YPReference reference)
		{
			References.Add(reference);            
		}

		public void SetAddress(string address, int format, bool swapMsbLsb)
		{
			BaseAddress = new YPAddress(address, format, swapMsbLsb);
		}

	    public bool ContainsScript()
	    {
            // The key is lowercased before the comparison, so keys such as "OnGetValue" or
            // "ONGETVALUE" also count as a script.
            return Properties.Where(item => item.Key.ToLower().Equals("ongetvalue")).Any();
	    }
	}

    [DataContract]
	public class YPStationImage : Base
	{
		[DataMember]
		public int StationNr { get; set; }
        [DataMember]
        public List<YPStationScreen> Screens { get; set; }
        [DataMember]
        public string MainScreen { get; set; }
	    /// <summary>
	    /// ModifyDate, FullPath, AccesCode and LastTimeRequested have no DataMember attribute, so
	    /// they are left out of the data contract.
	    /// </summary>
	    public DateTime ModifyDate { get; set; }
	    public string FullPath { get; set; }

	    public string AccesCode { get; set; }

	    public DateTime LastTimeRequested { get; set; }

	    public YPStationImage()
	    {
            Screens = new List<YPStationScreen>();
	        // Starts at DateTime.MinValue, which comes before any real timestamp.
	        LastTimeRequested = DateTime.MinValue;
	    }
	    
		public YPStationImage(int stationNr) : this()
		{
            StationNr = stationNr;
		}

        public YPStationScreen GetScreen(Guid id)
        {
            // Returns the first screen with a matching ID, or null if none matches.
            return Screens.FirstOrDefault(x => x.ID.Equals(id));
        }

        public YPStationScreen GetScreen(string name)
        {
            // Names are compared ignoring case under the current culture. Returns null if no
            // screen matches.
            return Screens.FirstOrDefault(x => x.Name.Equals(name, StringComparison.CurrentCultureIgnoreCase));
        }

        /// <summary>
        /// Finds the main screen by name through GetScreen, so it returns null when MainScreen is
        /// unset or names no existing screen.
        /// </summary>
        public YPStationScreen GetMainScreen()
        {
            return GetScreen(MainScreen);
        }
	}

    [DataContract]
    public class YPStationScreen : YPStationComponent
    {
		[DataMember]
        public List<YPStationComponent> ComponentList { get; set; }
		[DataMember]
        public List<YPImageValue> ImageList { get; set; }
        [DataMember]
        public string Name { get; set; }

		public YPStationScreen(string name) : this()
		{
			Name = name;
		}

        public YPStationScreen()
        {
            // Every screen gets the type "YPForm", and the named constructor chains here as well.
            Type = "YPForm";
            ComponentList = new List<YPStationComponent>();
            ImageList = new List<YPImageValue>();
        }


        public void AddComponent(YPStationComponent component)
        {
            ComponentList.Add(component);
        }

        /// <summary>
        /// Matching uses YPImageValue.Equals. An equal entry already in the list is returned
        /// instead of the argument, so callers should keep the returned instance.
        /// </summary>
        public YPImageValue GetOrAddImage(YPImageValue value)
        {
            var found = ImageList.FirstOrDefault(x => x.Equals(value));
            if (found == null)
            {
                found = value;
                ImageList.Add(value);
            }

            return found;
        }
    }
	[DataContract]
    public class YPTextReference : YPReference
    {
	    [DataMember]
        public string Text { get; set; } 

	    public override bool IsSet(int value)
        {
            // Compares the inherited Bit to the value exactly, one value per reference.
            return Bit == value;
        }

        public override string ToString()
        {
            return Text;
        }
    }
}
