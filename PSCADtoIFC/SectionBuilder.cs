using System;
using BELDABEX.Models;

namespace PSCADtoIFC
{
    /// <summary>
    /// Class for constructing Section from read attributes.
    /// </summary>
    class SectionBuilder
    {
        /// <summary>
        /// One builder is reused for every row; each field is assigned before every Create, so
        /// nothing carries over between sections.
        /// </summary>
        public int Id;
        public string Name { private get; set; }
        public char Shape { private get; set; }
        public int Type { private get; set; }
        /// <summary>
        /// Section Height
        /// </summary>
        public double H { private get; set; }
        /// <summary>
        /// Web Thickness.
        /// </summary>
        public double Tw { private get; set; }
        /// <summary>
        /// Top Flange Width
        /// </summary>
        public double B1 { private get; set; }
        /// <summary>
        /// Top Flange Thickness
        /// </summary>
        public double T1 { private get; set; }
        /// <summary>
        /// Bottom Flange Width
        /// </summary>
        public double B2 { private get; set; }
        /// <summary>
        /// Bottom Flange Thickness
        /// </summary>
        public double T2 { private get; set; }
        public double Ri { private get; set; }
        public double Ro { private get; set; }
        public double A1 { private get; set; }
        public double Slope { private get; set; }
        public bool ColdFormed { private get; set; }
        public int Material { private get; set; }

        /// <summary>
        /// Caller for the Section Creator
        /// </summary>
        /// <returns>Section</returns>
        public Section Create()
        {
            // The shape letter picks the subclass and which dimensions it takes; an unknown letter
            // throws, which aborts the whole read.
            var section = CreateFromShape(Shape);
            section.Id = Id;
            section.Name = Name;
            section.Type = (SecType)Type;
            section.Material = Material;
            // Only steel sections get a profile with root and toe radii, slope and cold-forming
            // data; other types keep the default.
            if (section.Type == SecType.Steel)
                section.Profile = new SteelProfile() { Ri = Ri, Ro = Ro, A1 = A1, Slope = Slope, ColdFormed = ColdFormed };
            // Outline points are computed last, after id, name, type and material are set.
            section.GetPoints();
            return section;
        }

        /// <summary>
        /// Instantiates a child class of Section
        /// </summary>
        /// <param name="shape">the type of section</param>
        /// <exception cref="NotImplementedException"></exception>
        private Section CreateFromShape(char shape)
        {
            return shape switch
            {
                'R' => new RSection(H, B1),
                'L' => new LSection(H, Tw, B1, T1),
                'C' => new CSection(H, Tw, B1, T1),
                'B' => new BSection(H, Tw, B1, T1),
                'T' => new TSection(H, Tw, B2, T2),
                'I' => new ISection(H, Tw, B1, T1, B2, T2),
                'O' => new OSection(B1),
                'P' => new PSection(B1, B1 - 2 * T1),
                _ => throw new NotImplementedException()
            };

        }
    }
}
