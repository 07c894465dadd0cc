/*
 * Builds display-ready model objects for a WPF attendance view from XML elements. The year, batch
 * and stream lists form a tree: each bYear turns its child elements into a BatchList, and each
 * Batch turns its children into a StreamList, passing the year and batch letter down so that
 * streams can format EK numbers. MemberList and AttendanceList wrap member and attendance records.
 * Member joins a member with an optional Stream and Attendance, which callers assign after
 * construction, and exposes read-only text for binding.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace E_Atttendance_2
{
    /// <summary>
    /// Each input element becomes one bYear, which in turn builds the whole batch and stream
    /// subtree beneath it.
    /// </summary>
    public class bYearList : ObservableCollection<bYear>
    {
        public bYearList(IEnumerable<XElement> input)
        {
            foreach (var ds in input)
            {
                Add(new bYear(ds));
            }
        }
    }

    public class BatchList : ObservableCollection<Batch>
    {

        /// <summary>
        /// Adds the given Batch objects as they are and creates no new ones.
        /// </summary>
        public BatchList(IEnumerable<Batch> batches)
        {
            foreach (var ds in batches)
            {
                Add(ds);
            }
        }

        /// <summary>
        /// The year is passed to every Batch so that its EK numbers carry the year digits.
        /// </summary>
        public BatchList(IEnumerable<XElement> batches,short year)
        {
            foreach (var ds in batches)
            {
                Add(new Batch(ds, year));
            }
        }

        public BatchList()
        {
        }
    }

    public class StreamList : ObservableCollection<Stream>
    {
        /// <summary>
        /// The year and batch letter are stored in each Stream, so Stream.EKNumber can be formed
        /// without walking back up the XML.
        /// </summary>
        public StreamList(IEnumerable<XElement> streams, short yr, char btch)
        {
            foreach (var ds in streams)
            {
                Add(new Stream(ds, yr, btch));
            }
        }
    }

    public class MemberList : ObservableCollection<Member>
    {
        /// <summary>
        /// Only members whose still-member attribute parses as true are added. Convert.ToBoolean
        /// accepts only "True" or "False" in any case and throws FormatException on other text.
        /// </summary>
        public MemberList(IEnumerable<XElement> members)
        {
            foreach (var ds in members)
            {
                if(Convert.ToBoolean(ds.Attribute(EAttendance.SStillMem).Value))
                {
                    Add(new Member(ds));
                }
                else
                { }
            }
        }

        public MemberList()
        { }
    }

    public class AttendanceList : ObservableCollection<Attendance>
    {
        public AttendanceList(IEnumerable<XElement> attendances)
        {
            foreach (var ds in attendances)
            {
                Add(new Attendance(ds));
            }
        }
    }

    public class Member
    {
        public string SurName { get; set; }
        public string FirstName { get; set; }
        public string OtherNames { get; set; }
        public string PhoneNumber { get; set; }
        public int MyBatchcode { get; set; }
        public int StateCode { get; set; }
        public int NameKey { get; set; }
        public DateTime Created { get; set; }
        public DateTime LastModified { get; set; }

        public Stream MyStreamA { get; set; }
        public Attendance MyAttendanceA { get; set; }

        /// <summary>
        /// Without a stream the batch part stays blank and the state code is left-padded to four
        /// digits, so 42 gives "Smith Ann EK/___/0042". Codes longer than four digits are not cut.
        /// </summary>
        public string Description
        {
            get
            {
                if (MyStreamA != null)
                {
                    return (SurName + " " + FirstName + " " + MyStreamA.EKNumber(StateCode));
                }
                else
                {
                    string stc = StateCode.ToString();
                    while (stc.Length < 4)
                    {
                        stc = "0" + stc;
                    }
                    return (SurName + " " + FirstName + " EK/___/" + stc);
                }
            }
            // Empty setters let two-way bindings write to these computed properties without
            // effect.
            set
            { }

        }

        /// <summary>
        /// Same text as Description's stream branch, plus two spaces before and three after the EK
        /// number.
        /// </summary>
        public string Heading
        {
            get
            {
                return (SurName + " " + FirstName + "  " + MyStreamA.EKNumber(StateCode) + "   ");        
            }
            set
            {
            }

        }

        public string Status 
        {
            get
            {
                if (MyAttendanceA != null)
                    return MyAttendanceA.Status;
                else 
                    return "";
            }
            set
            { }
        }

        public string TimeInfor 
        {
            get
            {
                // A default DateTime means no arrival was read, as for absent records, so the time
                // cell stays blank.
                if (MyAttendanceA != null && MyAttendanceA.Arrival != new DateTime())
                    return MyAttendanceA.Arrival.ToShortTimeString();
                else
                    return "";

            }
            set
            { }
        }
        public string Base 
        {
            get
            {
                if (MyAttendanceA != null)
                    return MyAttendanceA.Comments;
                else
                    return "";
            }
            set
            { }
        }

        public bool HasAttendance
        {
            get
            {
                if (MyAttendanceA != null)
                {
                    return true;
                }
                else
                    return false;
            }
            set
            { }
        }

        public bool FromAttendance 
        {
            // PhoneNumber is null only for members built from an Attendance, because that
            // constructor never sets it and the XML constructor always reads the attribute.
            get { if (PhoneNumber == null ) return true; else return false;}
        }

        /// <summary>
        /// Every listed attribute must be present, since each one is read through .Value. Dates and
        /// numbers are parsed with the current culture.
        /// </summary>
        public Member(XElement definintion)
        {
            SurName = definintion.Attribute(EAttendance.SSurname).Value;
            FirstName = definintion.Attribute(EAttendance.SFirstName).Value;
            OtherNames = definintion.Attribute(EAttendance.SOtherNames).Value;
            PhoneNumber = definintion.Attribute(EAttendance.SPhoneNumber).Value;
            MyBatchcode = Convert.ToInt32(definintion.Attribute(EAttendance.SBatchCode).Value);
            StateCode = Convert.ToInt32(definintion.Attribute(EAttendance.SStateCode).Value);
            NameKey = Convert.ToInt32(definintion.Attribute(EAttendance.SNameKey).Value);
            Created = Convert.ToDateTime(definintion.Attribute(EAttendance.SCreated).Value);
            LastModified = Convert.ToDateTime(definintion.Attribute(EAttendance.SLastModified).Value);
        }

        public Member(Attendance extract)
        {
            MyAttendanceA = extract;
            Created = extract.Arrival;
            LastModified = extract.Arrival;
            FirstName = "";
            SurName =  "";
            OtherNames = "";
            MyBatchcode = extract.BatchCode;
            StateCode = extract.StateCode;
        }
    }

    public class Attendance
    {
        private string ekNumber;

        public int NameKey { get; set; }

        public int DateKey { get; set; }

        public int AttKey { get; set; }

        public string verification { get; set; }

        public DateTime Arrival { get; set; }

        public string Comments { get; set; }

        public string Status { get; set; }

        public int BatchCode { get; set; }

        public int StateCode { get; set; }

        /// <summary>
        /// Uses the attached stream's format when there is one. Otherwise it falls back to the
        /// number built in the constructor, which is null unless the attendance element had child
        /// elements.
        /// </summary>
        public string GetEkNumber 
        {
            set
            {
            }
            get
            {
                if (Mystream != null)
                    return Mystream.EKNumber(StateCode);
                else
                    return ekNumber;
            }
            
        }

        public Stream Mystream { get; set; }

        /// <summary>
        /// Accepts two element shapes. A SMemAtt record sits under a member element, which supplies
        /// NameKey. A SAttendance record carries its own NameKey and takes DateKey from the SDay
        /// sibling under its parent.
        /// </summary>
        public Attendance(XElement inp)
        {
            if (inp.Name == EAttendance.SMemAtt)
            {
                NameKey = Convert.ToInt32(inp.Parent.Attribute(EAttendance.SNameKey).Value);
                // Absent records get AttKey -1 and keep default verification and Arrival values.
                if (inp.Attribute(EAttendance.SStatus).Value == EAttendance.SAbsent)
                {
                    AttKey = -1;
                    DateKey = Convert.ToInt32(inp.Attribute(EAttendance.SDkey).Value);
                }
                else
                {
                    AttKey = Convert.ToInt32(inp.Attribute(EAttendance.SAkey).Value);
                    DateKey = Convert.ToInt32(inp.Attribute(EAttendance.SDkey).Value);

                    verification = inp.Attribute(EAttendance.SVerification).Value;
                    Arrival = Convert.ToDateTime(inp.Attribute(EAttendance.STime).Value);
                }
            }
            else if (inp.Name == EAttendance.SAttendance)
            {
                NameKey = Convert.ToInt32(inp.Attribute(EAttendance.SNameKey).Value);
                DateKey = Convert.ToInt32(inp.Parent.Element(EAttendance.SDay).Attribute(EAttendance.SDkey).Value);
                AttKey = Convert.ToInt32(inp.Attribute(EAttendance.SAkey).Value);

                verification = inp.Attribute(EAttendance.SVerification).Value;
                Arrival = Convert.ToDateTime(inp.Attribute(EAttendance.STime).Value);

                // A child SValue element holds the batch and state codes used to build an EK
                // number for someone with no member record.
                if (inp.HasElements)
                {
                    string batchCode = inp.Element(EAttendance.SValue).Attribute(EAttendance.SBatchCode).Value; 
                    string stateCode = inp.Element(EAttendance.SValue).Attribute(EAttendance.SStateCode).Value;
                    // Searches every stream in the document for a matching batch code. First
                    // throws InvalidOperationException when none matches.
                    var streams = from ds in inp.Document.Element(EAttendance.SEAttendance).Descendants(EAttendance.SStream)
                                                 where ds.Attribute(EAttendance.SBatchCode).Value == batchCode
                                                 select ds;

                    XElement stream = streams.First();

                    // The numeric state code is taken before padding, so padding changes only the
                    // text.
                    StateCode = Convert.ToInt32(stateCode);
                    while (stateCode.Length < 4)
                    {
                        stateCode = "0" + stateCode;
                    }

                    BatchCode = Convert.ToInt32(batchCode);
                    // The stream's grandparent holds the year and its parent holds the batch
                    // letter. Year "2015", batch "a" and state "7" give "EK/15a/0007"; unlike
                    // Batch.EKNumber, the letter is not uppercased.
                    ekNumber = "EK/" + stream.Parent.Parent.Attribute(EAttendance.SValue).Value.Substring(2) + stream.Parent.Attribute(EAttendance.SValue).Value + "/" + stateCode;
                }
            }

            // Both shapes must carry status and content attributes. An element with any other name
            // skips both branches but still reads them here.
            Status = inp.Attribute(EAttendance.SStatus).Value;
            Comments = inp.Attribute(EAttendance.SContent).Value;
        }
    }

    public class bYear 
    {
        short value;
        public BatchList Content 
        {
            get { return content; } 
        }
        BatchList content;
        public short Value { get { return value;} }
        public override string ToString()
        {
            return "Year " + value;
        }

        public bYear(XElement year)
        {
            value = Convert.ToInt16(year.Attribute(EAttendance.SValue).Value);
            // All child elements are passed on. Batch throws FormatException for any that is not
            // an SBatch element, so a year element may hold only batches.
            content = new BatchList(year.Elements(), Value);
        }
    }

    public class Batch
    {
        char tagg;
        public StreamList Content { get { return content; } }
        StreamList content;
        short year;
        public char Tagg { get { return tagg; } }
        public string LongRep { get { return ToLongString(); } set { } }
        /// <summary>
        /// Drops the first two year digits and uppercases the tag. For example, 2015, 'b' and 123
        /// give "EK/15B/0123". A year of fewer than two digits makes Substring throw.
        /// </summary>
        public string EKNumber (int stateCode)
        {                
            string stc = stateCode.ToString();
            while (stc.Length < 4)
            {
                stc = "0" + stc;
            }
            return "EK/" + year.ToString().Substring(2) + tagg.ToString().ToUpper() + "/" + stc;
        }
        public override string ToString()
        {
            return " Batch " + tagg;
        }
        public string ToLongString()
        {
            return year.ToString() +  " Batch " + tagg;
        }
        public Batch(XElement Batch, short year)
        { 
            this.year = year;
            if (Batch.Name == EAttendance.SBatch)
            {
                // Convert.ToChar requires exactly one character and throws FormatException
                // otherwise.
                tagg = Convert.ToChar(Batch.Attribute(EAttendance.SValue).Value);
                content = new StreamList(Batch.Elements(),year,Tagg);
            }
            else { throw new System.FormatException(); }
        }
    }

    public class Stream
    {
        short year;
        char batch;
        byte value;
        public int BatchCode { get { return batchCode; } }
        int batchCode;

        public byte Value { get { return value; } }
        public override string ToString()
        {
            return "Stream " + value;
        }
        /// <summary>
        /// The stream's own number does not appear in the EK number, so every stream of a batch
        /// yields the same format as Batch.EKNumber.
        /// </summary>
        public string EKNumber(int stateCode)
        {            
            string stc = stateCode.ToString();
            while (stc.Length < 4)
            {
                stc = "0" + stc;
            }
            return "EK/" + year.ToString().Substring(2) + batch.ToString().ToUpper() + "/" + stc;
        }

        public Stream(XElement Stream, short yr, char btch)
        {
            if (Stream.Name == EAttendance.SStream)
            {
                year = yr;
                batch = btch;
                // Convert.ToByte limits stream numbers to 0–255 and throws OverflowException
                // beyond that.
                value = Convert.ToByte(Stream.Attribute(EAttendance.SValue).Value);
                // This batch code is the key that Attendance uses to match extracted records to a
                // stream.
                batchCode = Convert.ToInt32(Stream.Attribute(EAttendance.SBatchCode).Value);
            }
            else { throw new FormatException("Xelement denoting stream must be named after SStream"); }
        }
    }
}
