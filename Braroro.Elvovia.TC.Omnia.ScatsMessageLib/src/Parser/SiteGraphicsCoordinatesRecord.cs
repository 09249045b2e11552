using System.Linq;
using Braroro.Elvovia.TC.Libs.Abstractions;

namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser
{
    public class SiteGraphicsCoordinatesRecord : SiteGraphicsRecord
    {
        /// <summary>
        /// Gets the record type.
        /// </summary>
        /// <value>The record type.</value>
        public override DataModel.SiteGraphicsRecordType RecordType
        {
            get
            {
                return DataModel.SiteGraphicsRecordType.Coordinates;
            }
        }

        /// <summary>
        /// Gets the minimum length of the record body.
        /// </summary>
        /// <value>The minimum length of the record body.</value>
        public override ushort MinRecordBodyLength
        {
            get
            {
                return 18;
            }
        }
                                                                                                                                             
        /// <summary>
        /// The image scale in pixel per meter. When using the image on a computer screen the actual scale may differ somewhat from this value.
        /// </summary>
        public int Scale { get; set; }

        /// <summary>
        /// The image centre X (max 1024 as legacy, otherwise promille of image width).
        /// </summary>
        public int IntersectionCenterCoordinateX { get; set; } 

        /// <summary>
        /// The image centre Y (max 1024 as legacy, otherwise promille of image height).
        /// </summary>
        public int PictureCenterCoordinateY { get; set; }


        /// <summary>
        /// The Coordinate X of the signal displaybox1
        /// </summary>
        public int SignalGroupDisplayBox1CoordinateX { get; set; }

        /// <summary>
        /// The Coordinate Y of the signal displaybox1.
        /// </summary>
        public int SignalGroupDisplayBox1CoordinateY { get; set; }


        /// <summary>
        /// The Coordinate X of the signal displaybox2.
        /// </summary>
        public int SignalGroupDisplayBox2CoordinateX { get; set; }

        /// <summary>
        /// The Coordinate Y of the signal displaybox2.
        /// </summary>
        public int SignalGroupDisplayBox2CoordinateY { get; set; }

        /// <summary>
        ///  Geographic Eastings of the intersection.
        /// </summary>
        public long IntersectionLocationCoordinateX { get; set; }

        /// <summary>
        ///  Geographic Evaluation of the intersection.
        /// </summary>
        public long IntersectionLocationCoordinateY { get; set; }

        /// <summary>
        /// Parses the response.
        /// </summary>
        /// <param name="response">The response.</param>
        /// <param name="iRecordBody">I record body.</param>
        /// <param name="iResToIncrement">I res to increment.</param>
        protected override void Parse(byte[] response, int iRecordBody, out int iResToIncrement)
        {
            // The fields are read in fixed order and add up to 18 bytes, which matches
            // MinRecordBodyLength.
            int resIndex = iRecordBody;
            Scale = ScatsUtils.WordBytesToInt(response, resIndex, out resIndex); // 2 byte
            // Both image centre values are stored with an offset of 1024, so a raw value of 1024
            // decodes to 0.
            IntersectionCenterCoordinateX = ScatsUtils.WordBytesToInt(response, resIndex, out resIndex)-1024; // 2 byte
            PictureCenterCoordinateY = ScatsUtils.WordBytesToInt(response, resIndex, out resIndex)-1024; // 2 byte
            SignalGroupDisplayBox1CoordinateX = ScatsUtils.WordBytesToInt(response, resIndex, out resIndex); // 2 byte
            SignalGroupDisplayBox1CoordinateY = ScatsUtils.WordBytesToInt(response, resIndex, out resIndex); // 2 byte
            SignalGroupDisplayBox2CoordinateX = ScatsUtils.WordBytesToInt(response, resIndex, out resIndex); // 2 byte
            SignalGroupDisplayBox2CoordinateY = ScatsUtils.WordBytesToInt(response, resIndex, out resIndex); // 2 byte
            // Each geographic coordinate is 5 bytes wide, so the values are stored as long.
            IntersectionLocationCoordinateX = ScatsUtils.BytesToLong(response, resIndex, 5, out resIndex); // 5 byte
            IntersectionLocationCoordinateY = ScatsUtils.BytesToLong(response, resIndex, 5, out resIndex); // 5 byte
            iResToIncrement = resIndex;
        }
    }
}
