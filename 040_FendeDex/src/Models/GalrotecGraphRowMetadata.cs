/*
 * Describes a graph row and its parts for Json.NET. GalrotecGraphRowMetadata holds a title, a
 * color, a legend flag and lists of axes and series. GraphAxisMetadata and GraphSeriesMetadata
 * both derive from GalrotecRowMetadata, so each also reads the ParameterID, RowType and
 * DisplayOrder keys. Series name their axes by string in XAxisID and YAxisID. Accessors are plain
 * field reads and writes marked NoInlining, and the constructors add no setup, so any key missing
 * from the JSON leaves its default.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace FendeDex.Models
{
    public class GalrotecGraphRowMetadata : GalrotecRowMetadata
    {
        /// <summary>
        /// Color and Title are free strings, and nothing in this class checks their format on read
        /// or write.
        /// </summary>
        private string color;
        private string title;

        /// <summary>
        /// This field is private by C#'s default member access even without the keyword; a JSON
        /// object lacking LegendsVisible leaves it false.
        /// </summary>
        bool legendsVisible;

        /// <summary>
        /// Both lists start null because the empty constructor sets nothing. When the key is
        /// present, Json.NET creates a new list and assigns it through the setter; an explicit null
        /// in the JSON leaves the list null.
        /// </summary>
        private List<GraphAxisMetadata> axes;
        private List<GraphSeriesMetadata> series;

        [JsonProperty(PropertyName = "Color")]
        public string Color
        {
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            get => color;
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            set => color = value;
        }

        [JsonProperty(PropertyName = "Title")]
        public string Title
        {
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            get => title;
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            set => title = value;
        }


        [JsonProperty("LegendsVisible")]
        public bool LegendsVisible
        {
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            get => legendsVisible;
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            set => legendsVisible = value;
        }

        [JsonProperty("Axes")]
        public List<GraphAxisMetadata> Axes
        {
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            get => axes;
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            set => axes = value;
        }

        /// <summary>
        /// The blank line between the attribute and the property has no effect; the attribute still
        /// applies to Series.
        /// </summary>
        [JsonProperty("Series")]

        public List<GraphSeriesMetadata> Series
        {
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            get => series;
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            set => series = value;
        }

        /// <summary>
        /// Runs only the base constructor, so no field gets a value here.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public GalrotecGraphRowMetadata() : base()
        {

        }

    }

    /// <summary>
    /// Inherits ParameterID, RowType and DisplayOrder, so an axis object in JSON is read with those
    /// keys as well as its own.
    /// </summary>
    public class GraphAxisMetadata : GalrotecRowMetadata
    {
        private string id;
        private string color;
        private string title;
        /// <summary>
        /// The four doubles are stored exactly as read. Absent keys leave 0, so an axis with
        /// neither Min nor Max in its JSON comes out with both at 0.
        /// </summary>
        private double min;
        private double max;
        private double minIntervalLength;
        private double maximumRange;

        [JsonProperty("Id")]
        public string Id
        {
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            get => id;
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            set => id = value;
        }

        [JsonProperty("Color")]
        public string Color

        {
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            get => color;
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            set => color = value;
        }

        [JsonProperty("Title")]

        public string Title
        {
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            get => title;
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            set => title = value;
        }

        [JsonProperty("Min")]

        public double Min
        {
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            get => min;
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            set => min = value;
        }

        [JsonProperty("Max")]

        public double Max
        {
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            get => max;
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            set => max = value;
        }

        [JsonProperty("MinIntervalLength")]

        public double MinIntervalLength
        {
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            get => minIntervalLength;
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            set => minIntervalLength = value;
        }

        [JsonProperty("MaximumRange")]

        public double MaximumRange
        {
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            get => maximumRange;
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            set => maximumRange = value;
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public GraphAxisMetadata() : base()
        {
        }


    }

    /// <summary>
    /// Also a GalrotecRowMetadata, so series entries carry the base keys; it adds only a color, a
    /// title and the two axis references.
    /// </summary>
    public class GraphSeriesMetadata : GalrotecRowMetadata
    {
        private string color;
        private string title;
        /// <summary>
        /// These are plain strings, and this class does no lookup against GraphAxisMetadata.Id; a
        /// value that names no axis is kept as it is.
        /// </summary>
        private string xAxisID;
        private string yAxisID;


        [JsonProperty("Color")]
        public string Color

        {
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            get => color;
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            set => color = value;
        }

        [JsonProperty("Title")]

        public string Title
        {
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            get => title;
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            set => title = value;
        }

        [JsonProperty("XAxisID")]
        public string XAxisID

        {
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            get => xAxisID;
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            set => xAxisID = value;
        }

        [JsonProperty("YAxisID")]
        public string YAxisID

        {
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            get => yAxisID;
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            set => yAxisID = value;
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public GraphSeriesMetadata() : base()
        {
        }

    }
}
