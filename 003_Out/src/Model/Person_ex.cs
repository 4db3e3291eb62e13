/*
 * Extends Person with display text for the two education values, two department name strings and a
 * list of attached files.
 */
using System.Collections.Generic;
using Dornelor;

namespace Model
{
    public class Person_ex:Person
    {
        public string edu_text { get; set; }
        public string edu_text2 { get; set; }
        public string departnames { get; set; }
        public string departnames2 { get; set; }
        public List<FileURL> filelist { get; set; }
    }
    
}
