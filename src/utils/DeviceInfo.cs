/*
 * Holds rendering settings and formats them as DeviceInfo XML strings: one with all fourteen
 * settings, and one for image output with five. The caller sets the properties, then GetDeviceInfo
 * or GetDeviceInfoForImage inserts their current values with string.Format.
 */
namespace Zalvorio.utils
{
    public class DeviceInfo
    {
        /// <summary>
        /// Each {n} is filled by the n-th argument in GetDeviceInfo, so elements and arguments must
        /// be changed together.
        /// </summary>
        private const string xmlFormatter =
       @"<DeviceInfo>  
                <ColorDepth>{0}</ColorDepth>  
                <Columns>{1}</Columns>  
                <ColumnSpacing>{2}</ColumnSpacing>  
                <DpiX>{3}</DpiX>  
                <DpiY>{4}</DpiY>  
                <EndPage>{5}</EndPage>  
                <MarginBottom>{6}</MarginBottom>  
                <MarginLeft>{7}</MarginLeft>  
                <MarginRight>{8}</MarginRight>  
                <MarginTop>{9}</MarginTop>  
                <OutputFormat>{10}</OutputFormat>  
                <PageHeight>{11}</PageHeight>  
                <PageWidth>{12}</PageWidth>  
                <StartPage>{13}</StartPage>  
                </DeviceInfo>";

        public int ColorDepth { get; set; }
        public int Columns { get; set; }
        public int ColumnSpacing { get; set; }
        public int DpiX { get; set; }
        public int DpiY { get; set; }
        public int EndPage { get; set; }
        public int MarginBottom { get; set; }

        public int MarginLeft { get; set; }

        public int MarginRight { get; set; }
        public int MarginTop { get; set; }
        public GDIOutputFormat OutputFormat { get; set; }
        public int PageHeight { get; set; }
        public int PageWidth { get; set; }
        public int StartPage { get; set; }

        /// <summary>
        /// Properties not set here stay 0, and OutputFormat stays at its first enum value.
        /// </summary>
        public DeviceInfo()
        {
            ColorDepth = 24;
            Columns = 0;
            StartPage = 1;
            EndPage = 1;
        }

        public string GetDeviceInfo()
        {
            // Enum values print as their names, so OutputFormat PNG gives
            // <OutputFormat>PNG</OutputFormat>.
            string retString = string.Format(xmlFormatter, this.ColorDepth, this.Columns, this.ColumnSpacing,
                                             this.DpiX, this.DpiY, this.EndPage, this.MarginBottom,
                                             this.MarginLeft, this.MarginRight, this.MarginTop,
                                             this.OutputFormat, this.PageHeight, this.PageWidth, this.StartPage);
            return retString;
    }

        public string GetDeviceInfoForImage()
        {
            // With the defaults this gives StartPage 1, EndPage 1, OutputFormat BMP, DpiX 0 and
            // DpiY 0; margins, page size and colour depth are left out.
            string strFmt = "<DeviceInfo><StartPage>{0}</StartPage><EndPage>{1}</EndPage><OutputFormat>{2}</OutputFormat><DpiX>{3}</DpiX><DpiY>{4}</DpiY></DeviceInfo>";
            string retString = string.Format(strFmt, StartPage, EndPage, OutputFormat, DpiX, DpiY);
            return retString;
        }

        /// <summary>
        /// Declaration order fixes the numeric values, from BMP as 0 to TIFF as 5, and makes BMP
        /// the default.
        /// </summary>
        public enum GDIOutputFormat
        {
            BMP, 
            EMF, 
            GIF, 
            JPEG, 
            PNG, 
            TIFF
        };
    }
}
