/*
 * Keeps an attendance register in an XML document and exposes its state to WPF bindings as
 * dependency properties. Members, batches and attendance days live under one root element: a day
 * is prepared in NextAtt with a password and one-time verification codes, activated into CurrAtt,
 * marked against those codes in order, and closed into PrevAtt, where every active member receives
 * a MemAtt record. Each public operation that changes the document checks its preconditions on the
 * calling thread, claims a single busy slot by setting prelimStatus, and runs its worker through
 * delegate BeginInvoke on a thread-pool thread. A one-second DispatcherTimer copies the worker's
 * progress into Status, ends the call with EndInvoke, and also drives the automatic start of the
 * late-comer phase and the automatic close.
 */
using System;
using System.Windows;
using System.Xml.Linq;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Threading;
using System.IO;
using System.Security.Cryptography;
using System.Reflection;
using System.Runtime.Remoting.Messaging;

namespace E_Atttendance_2
{
    /// <summary>
    /// Dependency properties make the register's state bindable. A DependencyObject may only be
    /// read or written on the thread that created it, so the worker methods reach these properties
    /// through this.Dispatcher.Invoke.
    /// </summary>
    public class EAttendance : DependencyObject
    {
        /// <summary>
        /// Current clock value, refreshed on every timer tick.
        /// </summary>
        public static readonly DependencyProperty NowwProperty;
        /// <summary>
        /// Time left before the displayed late time. MinValue means no day is open and MaxValue
        /// means the late-comer phase has begun.
        /// </summary>
        public static readonly DependencyProperty LateRemProperty;
        /// <summary>
        /// Progress from 0 to progBarLen, copied from prelimStatus by StatusUpdate_Tick while a
        /// worker runs.
        /// </summary>
        public static readonly DependencyProperty StatusProperty;
        public static readonly DependencyProperty ProgBarVisibleProperty;
        /// <summary>
        /// Label of the operation in progress, or "Ready" when idle.
        /// </summary>
        public static readonly DependencyProperty CurrStatLblProperty;
        /// <summary>
        /// Result line of the last finished operation, prefixed with "Prev".
        /// </summary>
        public static readonly DependencyProperty PrevStatLblProperty;
        /// <summary>
        /// User message that StatusUpdate_Tick clears after about eleven ticks. An empty string
        /// means no warning.
        /// </summary>
        public static readonly DependencyProperty WarningProperty;
        /// <summary>
        /// Flat list of every Batch, rebuilt by ResetBatchList from BYearLst.
        /// </summary>
        public static readonly DependencyProperty BatchLstProperty;
        /// <summary>
        /// Year tree built from the Batches element. GetStream, GetBatch and GetYear search it.
        /// </summary>
        public static readonly DependencyProperty BYearLstProperty;
        /// <summary>
        /// Bound member list produced by CurrMembers.
        /// </summary>
        public static readonly DependencyProperty MemberLstProperty;
        public static readonly DependencyProperty AttBDayLstProperty;
        /// <summary>
        /// Marks made on the open day, read from CurrAtt's AkeyCount.
        /// </summary>
        public static readonly DependencyProperty AttMarkCountProperty;
        /// <summary>
        /// Marks on the open day that are not yet linked to a member.
        /// </summary>
        public static readonly DependencyProperty UnregCountProperty;

        /// <summary>
        /// Busy flag and progress in one value: -1 means idle, 0 claims the slot before a worker
        /// starts, and the worker raises it toward progBarLen. Every public operation checks for -1
        /// first, so only one worker runs at a time.
        /// </summary>
        private int prelimStatus = -1;
        /// <summary>
        /// Completion text set by the worker. It is shown as PrevStatLbl only if EndInvoke raises
        /// nothing.
        /// </summary>
        private string preStatlbl = "";
        /// <summary>
        /// Handle of the running delegate. StatusUpdate_Tick polls IsCompleted and passes the
        /// handle back to EndInvoke.
        /// </summary>
        private IAsyncResult currentWork;
        /// <summary>
        /// Full-scale progress value. Workers mark their stages with fractions of it, such as
        /// progBarLen / 3.
        /// </summary>
        private static readonly int progBarLen = 10000;
        /// <summary>
        /// Path that save() writes to. It is relative, so it resolves against the process's current
        /// directory.
        /// </summary>
        private string WorkingFileName = @"Tester1.xml";
        private DispatcherTimer myTimer;
        /// <summary>
        /// Ticks since the current warning was set. It counts up to 10 before the warning is
        /// cleared.
        /// </summary>
        private int warningCount = 0;
        /// <summary>
        /// Number of base-62 characters in each day's password. Four characters allow values from 0
        /// to 14,776,335.
        /// </summary>
        public static int passlen = 4;
        private Random ourRandSampler;

        /// <summary>
        /// Registers each dependency property once for the type. progBarLen is initialised before
        /// this body runs, so Status starts at 10000, a full bar. Noww's default is the time the
        /// type was first used. BatchLst, BYearLst and MemberLst get their values from Reload.
        /// </summary>
        static EAttendance() {
            FrameworkPropertyMetadata myimeta;

            myimeta = new FrameworkPropertyMetadata(DateTime.Now);
            NowwProperty = DependencyProperty.Register("Noww", typeof(DateTime), typeof(EAttendance), myimeta);

            // MinValue is the same "no open day" marker that MyTimer_Tick writes.
            myimeta = new FrameworkPropertyMetadata(TimeSpan.MinValue);
            LateRemProperty = DependencyProperty.Register("LateRem", typeof(TimeSpan), typeof(EAttendance), myimeta);

            myimeta = new FrameworkPropertyMetadata(progBarLen);
            StatusProperty = DependencyProperty.Register("Status", typeof(int), typeof(EAttendance), myimeta);

            myimeta = new FrameworkPropertyMetadata(Visibility.Hidden);
            ProgBarVisibleProperty = DependencyProperty.Register("ProgBarVisible", typeof(Visibility), typeof(EAttendance), myimeta);

            myimeta = new FrameworkPropertyMetadata("StaticConstructed");
            PrevStatLblProperty = DependencyProperty.Register("PrevStatLbl", typeof(string), typeof(EAttendance), myimeta);

            myimeta = new FrameworkPropertyMetadata("Ready");
            CurrStatLblProperty = DependencyProperty.Register("CurrStatLbl", typeof(string), typeof(EAttendance), myimeta);

            myimeta = new FrameworkPropertyMetadata("");
            WarningProperty = DependencyProperty.Register("Warning", typeof(string), typeof(EAttendance), myimeta);

            myimeta = new FrameworkPropertyMetadata();
            BatchLstProperty = DependencyProperty.Register("BatchLst", typeof(BatchList), typeof(EAttendance), myimeta);

            myimeta = new FrameworkPropertyMetadata();
            BYearLstProperty = DependencyProperty.Register("BYearLst", typeof(bYearList), typeof(EAttendance), myimeta);

            myimeta = new FrameworkPropertyMetadata();
            MemberLstProperty = DependencyProperty.Register("MemberLst", typeof(MemberList), typeof(EAttendance), myimeta);

            myimeta = new FrameworkPropertyMetadata();
            AttBDayLstProperty = DependencyProperty.Register("AttBDayLst", typeof(MemberList), typeof(EAttendance), myimeta);

            myimeta = new FrameworkPropertyMetadata();
            AttMarkCountProperty = DependencyProperty.Register("AttMarkCount", typeof(int), typeof(EAttendance), myimeta);

            myimeta = new FrameworkPropertyMetadata();
            UnregCountProperty = DependencyProperty.Register("UnregCount", typeof(int), typeof(EAttendance), myimeta);
        }

        /// <summary>
        /// Loads the working file. On FileNotFoundException it builds a fresh document and saves
        /// it; any other load error propagates. The timer is started here, but its handlers run
        /// only when the dispatcher processes ticks, after this constructor has finished on its
        /// thread.
        /// </summary>
        public EAttendance()
        {
            ourRandSampler = new Random();
            try
            {
                appDocument = XDocument.Load(WorkingFileName);
            }
            catch (FileNotFoundException)
            {
                // The new document gets the name "EDU-ICT" and is saved at once, so the next start
                // finds the file.
                CreateNewXdoc("EDU-ICT");
                save(WorkingFileName);
            }
            myTimer = new DispatcherTimer();
            myTimer.Interval = TimeSpan.FromMilliseconds(1000);
            myTimer.Tick += new EventHandler(MyTimer_Tick);
            // Both handlers share one 1000 ms timer. MyTimer_Tick runs first because it was
            // subscribed first.
            myTimer.Tick += new EventHandler(StatusUpdate_Tick);
            myTimer.Start();
            // Reload fills the bound lists from appDocument, so it must follow the load or
            // creation above.
            Reload();
            CurrStatLbl = "Ready";
        }

        /// <summary>
        /// Runs once a second on the UI thread. It refreshes Noww and then, only when no worker is
        /// active, maintains LateRem and advances the day's phases. An open day past 08:40 on its
        /// activation date switches to the late-comer phase. A late day whose activation date is no
        /// longer today is closed once no unregistered marks remain.
        /// </summary>
        private void MyTimer_Tick(object sender, EventArgs e)
        {
            Noww = DateTime.Now;
            // While a worker holds the busy slot the document may be half-changed, so the phase
            // checks wait for the next tick.
            if (prelimStatus != -1)
                return;
            if (CurrentOngoing)
            {
                // Counts down to 08:30 on the activation date. Activating at 08:10 shows 00:20:00.
                // After 08:30 the value goes negative until the late phase starts at 08:40.
                LateRem = ShoLateTime - DateTime.Now;
                if (Late)
                {
                    LateRem = TimeSpan.MaxValue;
                    // Any tick on a later calendar day closes the day. Without the unregCount
                    // check, CloseAttendance would reject the call and post its warning on every
                    // tick.
                    if ((ReaLateTime.Date != DateTime.Now.Date) && (unregCount == 0))
                    {
                        CloseAttendance();
                    }
                }
                else
                {
                    // ReaLateTime is 08:40, ten minutes after the displayed time, so marks made
                    // between 08:30 and 08:40 still count as punctual.
                    if (DateTime.Now > ReaLateTime)
                    {
                        LateRem = TimeSpan.MaxValue;
                        // StartLateComer claims the busy slot, so later ticks skip this block
                        // until its worker finishes and Late turns true.
                        StartLateComer();
                    }
                }
            }
            else
            {
                LateRem = TimeSpan.MinValue;
            }
        }

        /// <summary>
        /// Finishes background work on the UI thread. While a worker runs it mirrors prelimStatus
        /// into Status. Once the asynchronous call completes, it calls EndInvoke, resets the
        /// labels, hides the bar and frees the busy slot. Because EndInvoke is reached by
        /// reflection, an exception from the worker arrives wrapped in TargetInvocationException.
        /// Finally the method ages any warning.
        /// </summary>
        private void StatusUpdate_Tick(object sender, EventArgs e)
        {
            if (prelimStatus != -1)
            {
                Status = prelimStatus;
                if (currentWork.IsCompleted)
                {
                    try
                    {
                        // The delegate type differs per operation (Simple, delANM, delANB, delMA,
                        // delANA), so EndInvoke is found by reflection on the AsyncDelegate
                        // instead of through a typed call.
                        Delegate work = (Delegate)((AsyncResult)currentWork).AsyncDelegate;
                        // EndInvoke on the same IAsyncResult delivers the worker's outcome. An
                        // exception thrown inside the worker surfaces here.
                        work.GetType().GetMethod("EndInvoke").Invoke(work, new object[] { currentWork });
                        PrevStatLbl = "Prev " + preStatlbl;
                    }
                    catch (TargetInvocationException S)
                    {
                        // CurrStatLbl still holds the operation's label at this point, because it
                        // is reset to "Ready" only below.
                        PrevStatLbl = "Prev " + CurrStatLbl + " Failed";
                        Warning = S.InnerException.Message;
                        warningCount = 0;
                    }
                    CurrStatLbl = "Ready";
                    ProgBarVisible = Visibility.Hidden;
                    // The slot is freed last, after the UI state has been reset.
                    prelimStatus = -1;
                }
            }
            // A warning set with the count at 0 survives ten increments and is cleared on the
            // eleventh tick, about eleven seconds. AddNxtAtt starts the count at 5, which gives
            // about six seconds.
            if (Warning != "")
            {
                if (warningCount < 10)
                    warningCount++;
                else
                    Warning = "";
            }
        }

        /// <summary>
        /// Element and attribute names of the document. The root EAttendance carries NameCount,
        /// DayCount, BatchCount and CDSName, and holds Members, PrevAtt, CurrAtt (with AkeyCount),
        /// NextAtt and Batches. Member elements hold MemAtt records. Days are Day elements with V
        /// code children. Open marks are Attendance elements in CurrAtt. Batches nests Year, Batch
        /// and Stream.
        /// </summary>
        public static string SMemAtt = "MemAtt";
        public static string SAttendance = "Attendance";
        public static string SAkey = "Akey";
        public static string SVerification = "Verification";
        public static string STime = "Time";
        public static string SContent = "Content";
        public static string SStatus = "Status";
        public static string SLate = "Late";
        public static string SAbsent = "Absent";
        public static string SDay = "Day";
        public static string SPassword = "Password";
        public static string SCreated = "Created";
        public static string SDkey = "DayKey";
        public static string SPunctual = "Punctual";
        public static string SOthers = "Others";
        public static string SLateComers = "LateComers";
        public static string SLateComersTime = "LateComersTime";
        public static string SCloseTime = "CloseTime";
        public static string SComments = "Comments";
        public static string SDate = "Date";
        public static string SV = "V";
        public static string SYear = "Year";
        public static string SBatch = "Batch";
        public static string SStream = "Stream";
        public static string SValue = "Value";
        public static string SMember = "Member";
        public static string SSurname = "Surname";
        public static string SFirstName = "FirstName";
        public static string SOtherNames = "OtherNames";
        public static string SPhoneNumber = "PhoneNumber";
        public static string SBatchCode = "BatchCode";
        public static string SStateCode = "StateCode";
        public static string SNameKey = "NameKey";
        public static string SLastModified = "LastModified";
        public static string SStillMem = "StillMem";
        public static string SEAttendance = "EAttendance";
        public static string SNameCount = "NameCount";
        public static string SDayCount = "DayCount";
        public static string SBatchCount = "BatchCount";
        public static string SCDSName = "CDSName";
        public static string Smembers = "Members";
        public static string SprevAtt = "PrevAtt";
        public static string ScurrAtt = "CurrAtt";
        public static string SAkeyCount = "AkeyCount";
        public static string SNextAtt = "NextAtt";
        public static string SBatches = "Batches";


        /// <summary>
        /// These wrappers call GetValue and SetValue. Like any dependency property access, these
        /// calls throw when made from a thread other than the owner's.
        /// </summary>
        public DateTime Noww
        {
            get { return (DateTime)GetValue(NowwProperty); }
            set { SetValue(NowwProperty, value); }
        }

        public TimeSpan LateRem
        {
            get { return (TimeSpan)GetValue(LateRemProperty); }
            set { SetValue(LateRemProperty, value); }
        }

        public int Status
        {
            get { return (int)GetValue(StatusProperty); }
            set { SetValue(StatusProperty, value); }
        }

        public Visibility ProgBarVisible
        {
            get { return (Visibility)GetValue(ProgBarVisibleProperty); }
            set { SetValue(ProgBarVisibleProperty, value); }
        }

        public string CurrStatLbl
        {
            get { return (string)GetValue(CurrStatLblProperty); }
            set { SetValue(CurrStatLblProperty, value); }
        }

        public string PrevStatLbl
        {
            get { return (string)GetValue(PrevStatLblProperty); }
            set { SetValue(PrevStatLblProperty, value); }
        }

        public string Warning
        {
            get { return (string)GetValue(WarningProperty); }
            set { SetValue(WarningProperty, value); }
        }

        public BatchList BatchLst
        {
            get { return (BatchList)GetValue(BatchLstProperty); }
            set { SetValue(BatchLstProperty, value); }
        }

        public bYearList BYearLst
        {
            get { return (bYearList)GetValue(BYearLstProperty); }
            set { SetValue(BYearLstProperty, value); }
        }

        public MemberList MemberLst
        {
            get { return (MemberList)GetValue(MemberLstProperty); }
            set { SetValue(MemberLstProperty, value); }
        }

        public MemberList AttBDayLst
        {
            get { return (MemberList)GetValue(AttBDayLstProperty); }
            set { SetValue(AttBDayLstProperty, value); }
        }

        public int AttMarkCount
        {
            get { return (int)GetValue(AttMarkCountProperty); }
            set { SetValue(AttMarkCountProperty, value); }
        }

        public int UnregCount
        {
            get { return ((int)GetValue(UnregCountProperty)); }
            set { SetValue(UnregCountProperty, value); }
        }

        /// <summary>
        /// Start of the late-comer phase: 08:40 on the open day's activation date. Reading it
        /// throws through TimeCurrStart when no day is open, so callers check CurrentOngoing first.
        /// </summary>
        private DateTime ReaLateTime
        {
            get
            {
                DateTime templatetime = TimeCurrStart;
                return new DateTime(templatetime.Year, templatetime.Month, templatetime.Day, 08, 40, 00);
            }
        }

        /// <summary>
        /// Late time shown to users, 08:30 on the same date. Only the LateRem countdown uses it.
        /// </summary>
        private DateTime ShoLateTime
        {
            get
            {
                DateTime templatetime = TimeCurrStart;
                return new DateTime(templatetime.Year, templatetime.Month, templatetime.Day, 08, 30, 00);
            }
        }

        /// <summary>
        /// UnregAttChanged, NewBatchAdded and NxtAttActivated are raised inside the worker methods,
        /// so their handlers run on a thread-pool thread. load and CreateNew raise NewDocCreated on
        /// the caller's thread.
        /// </summary>
        public event AttMarkedEventHandler UnregAttChanged;
        public event Simple NewBatchAdded;
        public event Simple NxtAttActivated;
        public event Simple NewDocCreated;

        /// <summary>
        /// Lists the calendar dates of the open and closed days, dropping the time of day. A Day
        /// waiting in NextAtt has no Date attribute yet, because lenAddNxtAtt does not write one.
        /// </summary>
        public List<DateTime> Days
        {
            get
            {
                List<DateTime> Days = new List<DateTime>();

                // Let us take note that all days *Tags* if they have parent as NextAtt element...., there should be none of those for this property to be correct
                var dd = from c in docElement.Descendants(SDay) where (c.Parent.Name != SNextAtt) select c;

                foreach (XElement d in dd)
                {
                    Days.Add(Convert.ToDateTime(d.Attribute(SDate).Value).Date);
                }
                return Days;
            }
        }

        /// <summary>
        /// Root element; every query and edit starts from it.
        /// </summary>
        private XElement docElement
        {
            get
            {
                return appDocument.Element(SEAttendance);
            }
        }

        /// <summary>
        /// Returns the first direct child of the root with that name, such as Members or CurrAtt.
        /// CreateNewXdoc creates each section once.
        /// </summary>
        private XElement docChildren(string keyword)
        {
            return docElement.Element(keyword);
        }

        /// <summary>
        /// Activation time of the open day, written into its Date attribute by lenActivateNxtAtt.
        /// </summary>
        private DateTime TimeCurrStart
        {
            get
            {
                if (CurrentOngoing)
                {
                    return Convert.ToDateTime(docChildren(ScurrAtt).Element(SDay).Attribute(SDate).Value);
                }
                else
                {
                    throw new Exception("No Currently open Attendance");
                }
            }
        }

        private string CDSName
        {
            get
            {
                return docElement.Attribute(SCDSName).Value;
            }
        }

        /// <summary>
        /// Next NameKey to hand out. lenAddMember uses it as the new member's key and then
        /// increments it, so keys run 0, 1, 2 in creation order.
        /// </summary>
        private int NameCount
        {
            get
            {
                return Convert.ToInt32(docElement.Attribute(SNameCount).Value);
            }
        }

        /// <summary>
        /// Next DayKey to hand out. lenAddNxtAtt assigns it to the prepared Day and then increments
        /// it.
        /// </summary>
        private int DayCount
        {
            get
            {
                return Convert.ToInt32(docElement.Attribute(SDayCount).Value);
            }
        }

        /// <summary>
        /// Next BatchCode to hand out. lenAddBatch assigns it to the new Stream and then increments
        /// it.
        /// </summary>
        private int BatchCount
        {
            get
            {
                return Convert.ToInt32(docElement.Attribute(SBatchCount).Value);
            }
        }

        /// <summary>
        /// Counts members whose StillMem attribute parses as true. lenAddNxtAtt uses this count to
        /// size the day's code list.
        /// </summary>
        public int MembersCount
        {
            get
            {
                IEnumerable<XElement> mCount = from c in docChildren(Smembers).Elements(SMember) where (Convert.ToBoolean(c.Attribute(SStillMem).Value)) select c;
                return mCount.Count();
            }
        }

        /// <summary>
        /// Marks made on the open day. It is also the index of the next verification code.
        /// </summary>
        private int CurrentMarkedAttendanceCount
        {
            get
            {
                return Convert.ToInt32(docChildren(ScurrAtt).Attribute(SAkeyCount).Value);
            }
        }

        /// <summary>
        /// True when a prepared Day waits in NextAtt.
        /// </summary>
        public bool NextReady
        {
            get
            {
                if (docChildren(SNextAtt).HasElements)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// True once lenStartLateComer has stamped LateComersTime on the open Day; from then on
        /// lenMarkAttendance files marks as Late. It requires a Day in CurrAtt.
        /// </summary>
        public bool Late
        {
            get
            {
                int LCm = docChildren(ScurrAtt).Element(SDay).Attributes(SLateComersTime).Count();
                if (LCm == 1)
                    return true;
                else if (LCm == 0)
                    return false;
                else
                    throw new Exception();
            }
        }

        /// <summary>
        /// True when CurrAtt has any child element. The Day arrives there on activation and leaves
        /// on close, and the close also removes its Attendance marks.
        /// </summary>
        public bool CurrentOngoing
        {
            get
            {
                if (docChildren(ScurrAtt).HasElements)
                    return true;
                else
                    return false;
            }
            set
            {
            }
        }

        public XElement Batches { get { return docChildren(SBatches); } }

        /// <summary>
        /// While a day is open, yields the marks that still carry a Value child. lenMarkAttendance
        /// adds that child when the state code and batch match no member, and MarkRegistered
        /// removes it once they do. With no open day, it yields every Attendance element in CurrAtt
        /// without that filter.
        /// </summary>
        public IEnumerable<XElement> UnregisteredAtt
        {
            get
            {
                if (CurrentOngoing)
                {
                    return from c in docChildren(ScurrAtt).Elements(SAttendance) where (c.HasElements) select c;
                }
                else
                    return docChildren(ScurrAtt).Elements(SAttendance);
            }
        }

        /// <summary>
        /// Counts the Value children directly. Reload and the workers copy it into UnregCount, and
        /// CloseAttendance requires it to be zero.
        /// </summary>
        private int unregCount
        {
            get
            {
                return docChildren(ScurrAtt).Descendants(SValue).Count();
            }
        }

        /// <summary>
        /// Exposes the full-scale value, 10000, so a bound progress bar can use it as its maximum.
        /// </summary>
        public int ProgressBarLen
        {
            get { return progBarLen; }
            set { }
        }

        /// <summary>
        /// Changes where the next save writes, without loading anything from the new path.
        /// </summary>
        public string WorkingFile
        {
            set
            {
                WorkingFileName = value;
            }
        }

        /// <summary>
        /// Builds the bound member list. Each active member comes first, with its Stream resolved
        /// from its BatchCode. Then comes one entry per unregistered mark, built from the mark
        /// itself. GetStream throws when a BatchCode has no stream, and that aborts the whole list.
        /// </summary>
        public MemberList CurrMembers()
        {
            IEnumerable<XElement> RawPeople = from c in docChildren(Smembers).Elements(SMember) where (Convert.ToBoolean(c.Attribute(SStillMem).Value)) select c;
            MemberList toreturn = new MemberList();
            Member member;
            foreach (XElement Person in RawPeople)
            {
                member = new Member(Person);
                member.MyStreamA = GetStream(member.MyBatchcode);
                toreturn.Add(member);
            }
            foreach (XElement unregPerson in UnregisteredAtt)
            {
                member = new Member(new Attendance(unregPerson));
                member.MyStreamA = GetStream(member.MyBatchcode);
                toreturn.Add(member);
            }
            return toreturn;
        }

        /// <summary>
        /// Builds the same list limited to one day. A member is kept only when GetAttendance finds
        /// exactly one record for that day. An unregistered mark is kept only when its arrival date
        /// maps to the given DayKey. Failed lookups throw and are swallowed, and that is how people
        /// without a record are left out.
        /// </summary>
        public MemberList CurrMembers(int DayKey)
        {
            IEnumerable<XElement> RawPeople = from c in docChildren(Smembers).Elements(SMember) where (Convert.ToBoolean(c.Attribute(SStillMem).Value)) select c;
            MemberList toreturn = new MemberList();
            Member member;
            foreach (XElement Person in RawPeople)
            {
                member = new Member(Person);
                member.MyStreamA = GetStream(member.MyBatchcode);
                try
                {
                    member.MyAttendanceA = GetAttendance(DayKey, member.NameKey);
                    toreturn.Add(member);
                }
                catch (Exception)
                {
                }
            }
            foreach (XElement unregPerson in UnregisteredAtt)
            {
                member = new Member(new Attendance(unregPerson));
                try
                {
                    // GetDayKey throws when the arrival date matches no day, so such a mark is
                    // dropped by the empty catch.
                    if (GetDayKey(member.MyAttendanceA.Arrival.Date) == DayKey)
                    {
                        member.MyStreamA = GetStream(member.MyBatchcode);
                        toreturn.Add(member);
                    }
                }
                catch
                {
                }
            }
            return toreturn;
        }

        /// <summary>
        /// One entry per unregistered mark on the open day, each with its Stream resolved.
        /// </summary>
        public MemberList UnregMembers()
        {
            Member member;
            MemberList toreturn = new MemberList();
            foreach (XElement unregPerson in UnregisteredAtt)
            {
                member = new Member(new Attendance(unregPerson));
                member.MyStreamA = GetStream(member.MyBatchcode);
                toreturn.Add(member);
            }
            return toreturn;
        }

        /// <summary>
        /// Filters on state code alone, so marks from different batches that share the code all
        /// appear.
        /// </summary>
        public MemberList UnregMembers(int statecode)
        {
            MemberList toreturn;
            IEnumerable<Member> matches = from c in UnregMembers() where (c.StateCode == statecode) select c;
            toreturn = new MemberList();
            foreach (Member g in matches)
            {
                toreturn.Add(g);
            }
            return toreturn;
        }

        /// <summary>
        /// Applies the same state-code filter to CurrMembers, so registered and unregistered people
        /// with that code are returned together.
        /// </summary>
        public MemberList EkNumMembers(int stateCode)
        {
            MemberList toreturn;
            IEnumerable<Member> matches = from c in CurrMembers() where (c.StateCode == stateCode) select c;
            toreturn = new MemberList();
            foreach (Member g in matches)
            {
                toreturn.Add(g);
            }
            return toreturn;
        }

        /// <summary>
        /// The whole register in memory. Every query reads it, and every worker edits it and then
        /// saves it to WorkingFileName.
        /// </summary>
        XDocument appDocument;

        /// <summary>
        /// Writes first and records the name afterwards, so a failed save leaves the target path
        /// unchanged.
        /// </summary>
        private void save(string Name)
        {
            appDocument.Save(Name);
            WorkingFileName = Name;
        }

        private void save()
        {
            save(WorkingFileName);
        }

        /// <summary>
        /// Replaces the in-memory document. A load failure throws before WorkingFileName changes,
        /// so the previous document stays in use.
        /// </summary>
        public void load(string filename)
        {
            appDocument = XDocument.Load(filename);
            WorkingFileName = filename;
            Reload();
            if (NewDocCreated != null)
                NewDocCreated();
        }

        /// <summary>
        /// Saves the fresh skeleton under filename, which becomes the working file, and then
        /// rebuilds the bound lists.
        /// </summary>
        public void CreateNew(string filename,string CDSNAME)
        {
            CreateNewXdoc(CDSNAME);
            save(filename);
            Reload();
            if (NewDocCreated != null)
                NewDocCreated();
        }

        /// <summary>
        /// Rebuilds the bound batch and member lists and the counters from appDocument.
        /// ResetBatchList must run first, because CurrMembers resolves streams through BYearLst.
        /// </summary>
        private void Reload()
        {
            ResetBatchList();
            setMemberLst();
            setAttMarkProperty();
            UnregCount = unregCount;
        }

        /// <summary>
        /// Maps a digit value from 0 to 61 to one base-62 character: 0–9 become '0'–'9', 10–35
        /// become 'A'–'Z', and 36–61 become 'a'–'z'. For example, 37 gives 'a' + 1 = 'b'. Values of
        /// 62 and above throw.
        /// </summary>
        public static char Conv(byte index)
        {
            if (index >= 0)
            {
                if (index < 10)
                {
                    byte temp = Convert.ToByte(Convert.ToByte('0') + index);
                    return Convert.ToChar(temp);
                }
                else if (index < 36)
                {
                    byte temp = Convert.ToByte(Convert.ToByte('A') + (index - 10));
                    return Convert.ToChar(temp);
                }
                else if (index < 62)
                {
                    byte temp = Convert.ToByte(Convert.ToByte('a') + (index - 36));
                    return Convert.ToChar(temp);
                }
                else
                    throw new Exception("Overflowing Validation code base");
            }
            else
                throw new InvalidCastException("Invalid Input: It must be between 0 and 61");
        }

        /// <summary>
        /// Inverse of Conv: 'b' gives 98 - 97 + 36 = 37, 'B' gives 11 and '7' gives 7. Any other
        /// character throws. Convert.ToByte itself throws OverflowException for characters above
        /// 255.
        /// </summary>
        public static byte DeConv(char input)
        {
            byte temp = Convert.ToByte(input);
            byte a = Convert.ToByte('a');
            byte A = Convert.ToByte('A');
            byte d = Convert.ToByte('0');
            if ((temp >= a) && (temp <= Convert.ToByte('z')))
            {
                return (Convert.ToByte(temp - a + 36));
            }
            else if ((temp >= A) && (temp <= Convert.ToByte('Z')))
            {
                return (Convert.ToByte(temp - A + 10));
            }
            else if ((temp >= d) && (temp <= Convert.ToByte('9')))
            {
                return (Convert.ToByte(temp - d));
            }
            else
            {
                throw new Exception("invalid Input Character");
            }
        }

        /// <summary>
        /// Reads a base-62 string with its first character as the least significant digit. For
        /// example, "b1" is 37 + 1 × 62 = 99. A four-character password therefore ranges from 0 to
        /// 62^4 - 1 = 14,776,335; that number is written to the code sheet and typed back into
        /// GotPassWord.
        /// </summary>
        private static int ToBase(string raw)
        {
            int toreturn = 0;
            byte temp;

            for (int i = 0; i < raw.Length; i++)
            {
                temp = DeConv(raw[i]);
                toreturn = toreturn + temp * Convert.ToInt32(Math.Pow(62, i));
            }
            return toreturn;
        }

        /// <summary>
        /// Looks among the given elements for V entries with that Value. None gives false and one
        /// gives true. More than one throws FormatException, because codes must be unique.
        /// </summary>
        private static bool PreExist(string Code, IEnumerable<XElement> tocheck)
        {
            bool already = false;
            int count = 0;

            var Vls = from c in tocheck where ((c.Name == SV) && (c.Attribute(SValue).Value == Code)) select c;

            foreach (XElement match in Vls)
                count++;
            if (count > 1)
            {
                throw new FormatException("Wrong Format; more than one instance of the validation code must not exist");
            }
            if (count == 1)
            {
                already = true;
            }
            return already;
        }

        /// <summary>
        /// Draws len characters from a cryptographic generator and repeats until the code appears
        /// in no V element of PrevAtt, CurrAtt or NextAtt. The new Day in lenAddNxtAtt is already
        /// attached to NextAtt, so codes made earlier in the same loop are checked too.
        /// </summary>
        private string GenNewVCode(int len)
        {
            bool again = true;
            string toreturn = "";

            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                while (again)
                {
                    toreturn = "";
                    byte temp;
                    for (int i = 0; i < len; i++)
                    {
                        temp = NextCodeIndex(rng);
                        toreturn = toreturn + Conv(temp);
                    }
                    if (!(PreExist(toreturn)))
                        again = false;
                }
            }
            return toreturn;
        }

        /// <summary>
        /// Returns a value from 0 to 61 with equal chance. Bytes 248 to 255 are redrawn because 248
        /// is 4 × 62. Keeping them would make values 0–7 appear five times out of 256 instead of
        /// four.
        /// </summary>
        private static byte NextCodeIndex(RandomNumberGenerator rng)
        {
            byte[] buffer = new byte[1];
            do
            {
                rng.GetBytes(buffer);
            } while (buffer[0] >= 248);
            return (byte)(buffer[0] % 62);
        }

        /// <summary>
        /// Checks the three attendance sections separately. A code found in more than one section
        /// throws, so true or false is returned only for a consistent document.
        /// </summary>
        private bool PreExist(string Code)
        {
            int counter = 0;
            if (PreExist(Code, docChildren(SprevAtt).Descendants()))
                counter++;
            if (PreExist(Code, docChildren(ScurrAtt).Descendants()))
                counter++;
            if (PreExist(Code, docChildren(SNextAtt).Descendants()))
                counter++;

            if (counter == 0)
                return false;
            else if (counter == 1)
                return true;
            else
                throw new FormatException("Wrong Document Format; More than one instance of a validation code must not exist");
        }

        /// <summary>
        /// Issues a fresh three-character code, checked against every stored code.
        /// </summary>
        public string getCodeToConv()
        {
            return GenNewVCode(3);
        }

        /// <summary>
        /// Public entry to ToBase, with the same digit order.
        /// </summary>
        public int ToB(string inp)
        {
            return ToBase(inp);
        }

        /// <summary>
        /// Finds the member with this state code whose BatchCode belongs to the same Batch as
        /// batchCode, comparing ToLongString values, so a state code identifies a person across all
        /// streams of a batch. It searches every Member element regardless of StillMem. It returns
        /// the NameKey, returns -1 when nothing matches, and throws when several match.
        /// </summary>
        private int GetNameKey(int stateCode, int batchCode)
        {
            int cou = 0;
            // Placeholder that the loop replaces with the match. It is read only when exactly one
            // match was found.
            XElement NkFind = new XElement("dd");
            IEnumerable<XElement> findList = from c in docChildren(Smembers).Descendants(SMember) where (GetBatch(Convert.ToInt32(c.Attribute(SBatchCode).Value)).ToLongString() == GetBatch(batchCode).ToLongString()) && (c.Attribute(SStateCode).Value == stateCode.ToString()) select c;
            foreach (XElement Founded in findList)
            {
                cou++;
                NkFind = Founded;
            }
            if (cou == 1)
            {
                return Convert.ToInt32(NkFind.Attribute(SNameKey).Value);
            }
            else if (cou == 0)
                return -1;
            else
            {
                throw new Exception("No duplicate Member is allowed ");
            }
        }

        /// <summary>
        /// Returns the Value of the V child at position Akey in the open Day. An index at or past
        /// the number of codes makes the List indexer throw ArgumentOutOfRangeException, which
        /// MarkAttendance shows as a warning.
        /// </summary>
        private string getVerification(int Akey)
        {
            List<XElement> codes = new List<XElement>(docChildren(ScurrAtt).Element(SDay).Elements(SV));
            return codes[Akey].Attribute(SValue).Value;
        }

        /// <summary>
        /// Codes must be used in the order they were generated. With AkeyCount at 3, only the code
        /// on sheet line "3.)" is accepted.
        /// </summary>
        private bool Verify(string Verification)
        {
            if (CurrentOngoing)
            {
                int temp = Convert.ToInt32(docChildren(ScurrAtt).Attribute(SAkeyCount).Value);
                string dx = getVerification(temp);
                if (dx == Verification)
                {
                    return true;
                }
                else
                    return false;
            }
            else
                throw new Exception("Activate the Attendance first");
        }

        /// <summary>
        /// Compares against the open Day's password when a day is open, and otherwise against the
        /// prepared Day in NextAtt. Both are stored as base-62 text and converted with ToBase
        /// before the comparison.
        /// </summary>
        private bool GotPassWord(int val)
        {
            XElement dd = docChildren(SNextAtt);
            if (CurrentOngoing)
            {
                dd = docChildren(ScurrAtt).Element(SDay);
            }
            else
                dd = dd.Element(SDay);
            int expected = ToBase(dd.Attribute(SPassword).Value);
            if (expected == val)
                return true;
            else
                return false;
        }

        /// <summary>
        /// True when GetNameKey finds a member for this state code and batch.
        /// </summary>
        private bool Registered(int stateCode, int batchCode)
        {
            if (GetNameKey(stateCode, batchCode) == -1)
                return false;
            else return true;
        }

        /// <summary>
        /// Checks the open and closed days for the same calendar date. ActivateNxtAtt uses it to
        /// allow only one day per date.
        /// </summary>
        private bool DayPreExist(DateTime day)
        {
            IEnumerable<XElement> D = from c in docElement.Descendants(SDay) where (c.Parent.Name != SNextAtt) && (Convert.ToDateTime(c.Attribute(SDate).Value).Date == day.Date) select c;
            if (D.Count() == 0)
                return false;
            else
                return true;
        }

        /// <summary>
        /// Tells whether the person is already marked on the open day. A registered person is found
        /// by NameKey. An unregistered one is found by an Attendance with NameKey -1 whose Value
        /// child holds the same state code and the exact same BatchCode, so a mark from another
        /// stream of the same batch does not count as a repeat.
        /// </summary>
        private bool AttPreExist(int stateCode, int batchCode)
        {
            if (CurrentOngoing)
            {
                int nk = GetNameKey(stateCode, batchCode);
                if (nk == -1)
                {
                    IEnumerable<XElement> Ch = from c in docChildren(ScurrAtt).Elements(SAttendance) where ((c.Attribute(SNameKey).Value == (-1).ToString()) && (c.Element(SValue).Attribute(SStateCode).Value == stateCode.ToString()) && (c.Element(SValue).Attribute(SBatchCode).Value == batchCode.ToString())) select c;
                    if (Ch.Count() == 0)
                        return false;
                    else
                        return true;
                }
                else
                {
                    IEnumerable<XElement> Ch = from c in docChildren(ScurrAtt).Elements(SAttendance) where (Convert.ToInt32(c.Attribute(SNameKey).Value) == nk) select c;
                    if (Ch.Count() == 0)
                        return false;
                    else
                        return true;
                }
            }
            else
                throw new Exception("An attendance must be ongoing for this to be checked");
        }

        /// <summary>
        /// Links the open day's single unregistered mark for this person to their NameKey. The
        /// NameKey is written on the Attendance, its Time is returned, and the Value child is
        /// removed, which lowers unregCount by one. It saves immediately and runs on the worker
        /// thread when lenAddMember calls it.
        /// </summary>
        public DateTime MarkRegistered(int stateCode,int BatchCode)
        {
            int NK = GetNameKey(stateCode, BatchCode);
            if (NK == -1)
            {
                throw new Exception("This person has not been registered");
            }
            IEnumerable<XElement> unregValues = from c in docChildren(ScurrAtt).Descendants(SValue) where (c.Attribute(SStateCode).Value == stateCode.ToString()) && (GetBatch(Convert.ToInt32(c.Attribute(SBatchCode).Value)).ToLongString() == GetBatch(BatchCode).ToLongString()) select c;
            // Zero matching marks and several matching marks both throw.
            if (unregValues.Count()==1)
            {
                XElement unregValue = unregValues.First();
                unregValue.Parent.SetAttributeValue(SNameKey, NK);
                DateTime toreturn = Convert.ToDateTime(unregValue.Parent.Attribute(STime).Value);
                unregValue.Remove();
                save();
                return toreturn;
            }
            else
                throw new Exception("Just one Instance of this could not be found biko");
        }

        /// <summary>
        /// The user types the decimal number from the code sheet. Input that is not an integer
        /// fails TryParse and returns false before any comparison.
        /// </summary>
        public bool GotPassWord(string password)
        {
            int val;
            return int.TryParse(password, out val) && GotPassWord(val);
        }

        /// <summary>
        /// Rebuilds the year tree from the Batches element and flattens it into BatchLst. It sets
        /// dependency properties, so workers call it through Dispatcher.Invoke.
        /// </summary>
        private void ResetBatchList()
        {
            BYearLst = new bYearList(Batches.Elements(SYear));
            BatchLst = new BatchList();
            foreach (bYear bYR in BYearLst)
            {
                foreach (Batch bTch in bYR.Content)
                {
                    BatchLst.Add(bTch);
                }
            }
        }

        /// <summary>
        /// Target of the myyears delegate, which lets other threads read BYearLst on the UI thread.
        /// </summary>
        private bYearList getBYrLst()
        {
            return BYearLst;
        }

        private BatchList getbatchlst()
        {
            return BatchLst;
        }

        /// <summary>
        /// Refreshes MemberLst and UnregCount; workers marshal it to the UI thread.
        /// </summary>
        private void setMemberLst()
        {
            MemberLst = CurrMembers();
            UnregCount = unregCount;
        }

        /// <summary>
        /// Refreshes the counters only while a day is open, so after a close the last values stay
        /// in place.
        /// </summary>
        private void setAttMarkProperty()
        {
            if (CurrentOngoing)
            {
                UnregCount = unregCount;
                AttMarkCount = CurrentMarkedAttendanceCount;
            }
        }

        /// <summary>
        /// Reads BYearLst through Dispatcher.Invoke so it also works from worker threads, then
        /// returns the first Stream whose BatchCode matches. An unknown code throws.
        /// </summary>
        public Stream GetStream(int batchCode)
        {
            myyears put = new myyears(getBYrLst);
            bYearList bYL = (bYearList)this.Dispatcher.Invoke(put);
            foreach (bYear bYR in bYL)
            {
                foreach (Batch bTch in bYR.Content)
                {
                    foreach (Stream stream in bTch.Content)
                    {
                        if (stream.BatchCode == batchCode)
                            return stream;
                    }
                }
            }
            throw new Exception();
        }

        /// <summary>
        /// Walks the same tree as GetStream and returns the Batch enclosing the matching Stream. An
        /// unknown code throws.
        /// </summary>
        public Batch GetBatch(int batchCode)
        {
            myyears put = new myyears(getBYrLst);
            bYearList bYL = (bYearList)this.Dispatcher.Invoke(put);
            foreach (bYear bYR in bYL)
            {
                foreach (Batch bTch in bYR.Content)
                {
                    foreach (Stream stream in bTch.Content)
                    {
                        if (stream.BatchCode == batchCode)
                            return bTch;
                    }
                }
            }
            throw new Exception();
        }

        /// <summary>
        /// Walks the same tree and returns the Year enclosing the matching Stream. An unknown code
        /// throws.
        /// </summary>
        public bYear GetYear(int batchCode)
        {
            myyears put = new myyears(getBYrLst);
            bYearList bYL = (bYearList)this.Dispatcher.Invoke(put);
            foreach (bYear bYR in bYL)
            {
                foreach (Batch bTch in bYR.Content)
                {
                    foreach (Stream stream in bTch.Content)
                    {
                        if (stream.BatchCode == batchCode)
                            return bYR;
                    }
                }
            }
            throw new Exception();
        }

        /// <summary>
        /// Finds a member's record for one day. Closed days are searched first: MemAtt children
        /// matched by DayKey and by the owning member's NameKey. After that, the open day's
        /// Attendance elements are matched by the DayKey of the Day beside them. Keys out of range
        /// throw "Wrong parameter", and the lack of a single match throws "Does not Exist".
        /// </summary>
        public Attendance GetAttendance(int DayKey, int NameKey)
        {
            if ((NameKey != -1) && (DayKey < DayCount) && (NameKey < NameCount))
            {
                var records = from c in docChildren(Smembers).Descendants(SMemAtt) where (Convert.ToInt32(c.Attribute(SDkey).Value) == DayKey) && (Convert.ToInt32(c.Parent.Attribute(SNameKey).Value) == NameKey) select c;
                if (records.Count() == 1)
                {
                    return new Attendance(records.First());
                }
                // Attendance elements are created only in CurrAtt and are renamed to MemAtt on
                // close, so their parent holds the Day being compared.
                records = from c in docElement.Descendants(SAttendance) where (Convert.ToInt32(c.Parent.Element(SDay).Attribute(SDkey).Value) == DayKey) && (Convert.ToInt32(c.Attribute(SNameKey).Value) == NameKey) select c;
                if (records.Count() == 1)
                {
                    return new Attendance(records.First());
                }
                throw new Exception("Does not Exist");
            }
            throw new Exception("Wrong parameter");
        }

        /// <summary>
        /// Maps a calendar date to the DayKey of the open or closed day on that date. No match or
        /// several matches throw.
        /// </summary>
        public int GetDayKey(DateTime toget)
        {
            IEnumerable<XElement> KeyDays = from c in docElement.Descendants(SDay) where (c.Parent.Name != SNextAtt) && (Convert.ToDateTime(c.Attribute(SDate).Value).Date == toget.Date) select c;
            int count=0;
            int dayKey = 0;
            foreach (XElement day in KeyDays)
            {
                count++;
                if (count == 1)
                {
                    dayKey = Convert.ToInt32(day.Attribute(SDkey).Value);
                }
                else
                {
                    throw new Exception("There must be only one instance of this date");
                }
            }
            if (count == 0)
            {
                throw new Exception("There must exist one instance of the date presented");
            }
            return dayKey;
        }

        /// <summary>
        /// Shows msg for about eleven ticks. count serves only as a guard: values of 10 or more
        /// throw.
        /// </summary>
        public void Warn(string msg,int count)
        {
            if (count < 10)
            {
                Warning = msg;
                warningCount = 0;
            }
            else
                throw new Exception("greater than planned");
        }

        /// <summary>
        /// Signature of UnregAttChanged, carrying the batch and state codes of the affected mark.
        /// </summary>
        public delegate void AttMarkedEventHandler(int BatchCode, int StateCode);

        /// <summary>
        /// Parameterless delegate used for events, workers and Dispatcher.Invoke calls.
        /// </summary>
        public delegate void Simple();

        /// <summary>
        /// Starts the late-comer phase in the background, using the pattern every public operation
        /// shares. It claims the slot with 0. When a precondition fails, it posts a warning and
        /// returns the slot to -1; otherwise it shows the label and bar and starts the worker. When
        /// the slot is already taken, only the warning changes.
        /// </summary>
        public void StartLateComer()
        {
            if (prelimStatus == -1)
            {
                prelimStatus = 0;
                if (CurrentOngoing)
                {
                    CurrStatLbl = "Starting LateComers";
                    ProgBarVisible = Visibility.Visible;
                    Simple work = new Simple(lenStartLateComer);
                    // BeginInvoke runs the worker on a thread-pool thread. StatusUpdate_Tick keeps
                    // the returned handle for EndInvoke.
                    currentWork = work.BeginInvoke(null, null);
                }
                else
                {
                    Warning = "No ongoing Attendance Selected";
                    warningCount = 0;
                    prelimStatus = -1;
                }
            }
            else
            {
                Warning = "Busy, Try Later";
                warningCount = 0;
            }

        }

        /// <summary>
        /// Stamps the current time as LateComersTime on the open Day. From then on Late is true and
        /// MyTimer_Tick keeps LateRem at MaxValue.
        /// </summary>
        private void lenStartLateComer()
        {
            XElement DayOb = docChildren(ScurrAtt).Element(SDay);

            DayOb.SetAttributeValue(SLateComersTime, DateTime.Now);
            save();
            prelimStatus = progBarLen;
            preStatlbl = "Late Comer List Started";
        }

        public delegate void delANM(string SurName, string Name1, string NameO, string phoneNumber, int StateCode, int batchcode);

        /// <summary>
        /// Rejects a person who is already an active member with the same state code in the same
        /// Batch. The check runs on the calling thread before the worker starts.
        /// </summary>
        public void AddMember(string SurName, string Name1, string NameO, string phoneNumber, int StateCode, int batchcode)
        {
            if (prelimStatus == -1)
            {
                prelimStatus = 0;
                IEnumerable<XElement> CheckUp = from c in docChildren(Smembers).Elements() where (Convert.ToBoolean(c.Attribute(SStillMem).Value)) && (Convert.ToInt32(c.Attribute(SStateCode).Value) == StateCode) && GetBatch(Convert.ToInt32(c.Attribute(SBatchCode).Value)).ToLongString() == GetBatch(batchcode).ToLongString() select c;
                if (CheckUp.Count() == 0)
                {
                    CurrStatLbl = "Adding A New Member";
                    ProgBarVisible = Visibility.Visible;
                    delANM work = new delANM(lenAddMember);
                    currentWork = work.BeginInvoke(SurName, Name1, NameO, phoneNumber, StateCode, batchcode,null,null);                 
                }
                else
                {
                    Warning = "This Member has been created before";
                    warningCount = 0;
                    prelimStatus = -1;
                }
            }
            else
            {
                Warning = "Busy, Try Later";
                warningCount = 0;
            }
        }

        /// <summary>
        /// Builds the Member element keyed with the current NameCount, and adds it after a second
        /// duplicate check that compares the exact BatchCode rather than the Batch. If a day is
        /// open and one unregistered mark matches the new member's state code and Batch,
        /// MarkRegistered attaches that mark and the member's Created time becomes the mark's
        /// arrival time. The bound list is rebuilt on the UI thread before the final save.
        /// </summary>
        private void lenAddMember(string SurName, string Name1, string NameO, string phoneNumber, int StateCode, int batchcode)
        {
            XElement person;
            XAttribute SName = new XAttribute(SSurname, SurName);
            XAttribute FName = new XAttribute(SFirstName, Name1);
            XAttribute ONames = new XAttribute(SOtherNames, NameO);
            XAttribute PhNumber = new XAttribute(SPhoneNumber, phoneNumber);
            XAttribute Stcode = new XAttribute(SStateCode, StateCode);
            XAttribute NK = new XAttribute(SNameKey, NameCount); //This is not the {docElement.Element(NameKey)} , it is the {NameCount}
            XAttribute BatchC = new XAttribute(SBatchCode, batchcode);
            XAttribute Crtd = new XAttribute(SCreated, DateTime.Now);
            XAttribute Lstm = new XAttribute(SLastModified, DateTime.Now);
            XAttribute StiMem = new XAttribute(SStillMem, true);
            person = new XElement(SMember, SName, FName, ONames, PhNumber, Stcode, NK, BatchC, Crtd, Lstm, StiMem);
            // Progress moves through thirds: 3333, then 6666 of 10000.
            prelimStatus = progBarLen / 3;
            IEnumerable<XElement> CheckUp = from c in docChildren(Smembers).Elements() where (Convert.ToBoolean(c.Attribute(SStillMem).Value)) && (c.Attribute(SStateCode).Value == StateCode.ToString()) && (c.Attribute(SBatchCode).Value == batchcode.ToString()) select c;
            prelimStatus = (progBarLen / 3) * 2;
            if (CheckUp.Count() == 0)
            {
                docChildren(Smembers).Add(person);
                // NameCount is raised only after the add, so the key just used is never handed out
                // again.
                docElement.SetAttributeValue(SNameCount, NameCount + 1);
            }
            else
            {
                throw new Exception("This member Exist before");
            }

            if (CurrentOngoing)
            {
                IEnumerable<XElement> unregAtt = from c in UnregisteredAtt where (c.Element(SValue).Attribute(SStateCode).Value == StateCode.ToString()) && (GetBatch(Convert.ToInt32(c.Element(SValue).Attribute(SBatchCode).Value)).ToLongString() == GetBatch(batchcode).ToLongString()) select c;
                if (unregAtt.Count() == 1)
                {
                    DateTime h = MarkRegistered(StateCode, batchcode);
                    // Crtd is already part of the added element, so changing it updates the
                    // document directly.
                    Crtd.SetValue(h);
                    Lstm.SetValue(DateTime.Now);
                    if (UnregAttChanged != null)
                    {
                        UnregAttChanged(batchcode, StateCode);
                    }
                }
            }
            // MemberLst is a dependency property, so it is set on the UI thread.
            this.Dispatcher.Invoke(new Simple(setMemberLst));
            save();
            preStatlbl = Name1 + " Added";
            prelimStatus = progBarLen;
        }

        public delegate void delANB(short year, char Batch, byte Stream);

        /// <summary>
        /// Rejects a combination of year, uppercased batch letter and stream number that already
        /// has a stream with a BatchCode below BatchCount. The worker checks again while editing.
        /// </summary>
        public void AddBatch(short year, char Batch, byte Stream)
        {
            if (prelimStatus == -1)
            {
                prelimStatus = 0;
                var s = from c in docChildren(SBatches).Descendants(SStream) where (c.Attribute(SValue).Value == Stream.ToString()) && (c.Parent.Attribute(SValue).Value == Batch.ToString().ToUpper()) && (c.Parent.Parent.Attribute(SValue).Value == year.ToString()) && (Convert.ToInt32(c.Attribute(SBatchCode).Value) < Convert.ToInt32(docElement.Attribute(SBatchCount).Value)) select c;
                if (s.Count() == 0)
                {
                    CurrStatLbl = "Adding A New Batch";
                    ProgBarVisible = Visibility.Visible;
                    delANB work = new delANB(lenAddBatch);
                    currentWork = work.BeginInvoke(year, Batch, Stream, null,null);                  
                }
                else
                {
                    Warning = "Error, This Batch Exist before";
                    warningCount = 0;
                    prelimStatus = -1;
                }
            }
            else
            {
                Warning = "Busy, Try Later";
                warningCount = 0;
            }
        }

        /// <summary>
        /// Finds or creates the Year element, then the Batch element under it, then appends a
        /// Stream whose BatchCode equals BatchCount and increments the count. With BatchCount 3,
        /// the stream gets code 3 and the count becomes 4. An existing stream with the same number
        /// under that batch throws, so a combination is never stored twice.
        /// </summary>
        private void lenAddBatch(short year, char Batch, byte Stream)
        {
            // BatchParent holds the Batches section here and is reused below for the Batch
            // element.
            XElement BatchParent = docChildren(SBatches);
            XElement year_E = new XElement(SYear, new XAttribute(SValue, year));
            XElement stream_E;
            XAttribute bval;
            bool first = true;

            var matches = from c in BatchParent.Elements() where (c.Attribute(SValue).Value == year.ToString()) select c;
            foreach (XElement existing in matches)
            {
                if (first)
                {
                    year_E = existing;
                    first = false;
                }
                else
                {
                    throw new FormatException("You cant have two instance of the same year in a batch element");
                }
            }
            // No existing Year matched, so the one built above is attached.
            if (first)
            {
                BatchParent.Add(year_E);
            }
            // Batch letters are uppercased, so 'b' and 'B' name the same batch.
            bval = new XAttribute(SValue, Batch.ToString().ToUpper());
            BatchParent = new XElement(SBatch, bval);
            first = true;
            matches = from c in year_E.Elements() where (c.Attribute(SValue).Value == Batch.ToString().ToUpper()) select c;
            foreach (XElement existing in matches)
            {
                if (first)
                {
                    BatchParent = existing;
                    first = false;
                }
                else
                {
                    throw new FormatException("The Year element should not have any repeated batch");
                }
            }
            if (first)
            {
                year_E.Add(BatchParent);
            }
            bval = new XAttribute(SValue, Stream);
            XAttribute bcodeVal = new XAttribute(SBatchCode, BatchCount);
            stream_E = new XElement(SStream, bval, bcodeVal);
            first = true;
            matches = from c in BatchParent.Elements() where (c.Attribute(SValue).Value == Stream.ToString()) select c;
            foreach (XElement existing in matches)
            {
                int batchCode = Convert.ToInt32(existing.Attribute(SBatchCode).Value);
                if ((first) && (batchCode < BatchCount) && (batchCode >= 0))
                {
                    first = false;
                }
                else
                {
                    throw new FormatException("A batch element should never have more than one instance of the same stream");
                }
            }
            // Reaching here with first false means the stream already exists.
            if (!first)
            {
                throw new DuplicateWaitObjectException("This batch Information exist before \n You can't be allowed to duplicate it");
            }
            BatchParent.Add(stream_E);
            docElement.SetAttributeValue(SBatchCount, BatchCount + 1);
            // The batch lists are rebuilt on the UI thread before saving. NewBatchAdded is raised
            // only after the save.
            this.Dispatcher.Invoke(new Simple(ResetBatchList));
            save();
            if (NewBatchAdded != null)
                NewBatchAdded();
            preStatlbl = year + " batch " + Batch + " Stream " + Stream + " Added";
            prelimStatus = progBarLen;
        }

        /// <summary>
        /// Opens the prepared day only when one waits in NextAtt, no day is open, and no open or
        /// closed day already has today's date.
        /// </summary>
        public void ActivateNxtAtt()
        {
            if (prelimStatus == -1)
            {
                prelimStatus = 0;
                if (docChildren(SNextAtt).HasElements)
                {
                    if (!CurrentOngoing)
                    {
                        if (!DayPreExist(DateTime.Now))
                        {
                            CurrStatLbl = "Activating Next Attendance";
                            ProgBarVisible = Visibility.Visible;
                            Simple work = new Simple(lenActivateNxtAtt);
                            currentWork = work.BeginInvoke(null, null);
                        }
                        else
                        {
                            Warning = "Only One Attendance per day";
                            warningCount = 0;
                            prelimStatus = -1;
                        }
                    }
                    else
                    {
                        Warning = "All Ongoing Attendance must be closed first";
                        warningCount = 0;
                        prelimStatus = -1;
                    }
                }
                else
                {
                    Warning = "Create Attendance before Activating";
                    warningCount = 0;
                    prelimStatus = -1;
                }
            }
            else
            {
                Warning = "Busy, Try Later";
                warningCount = 0;
            }
        }

        /// <summary>
        /// Moves the prepared Day into CurrAtt. The copy is added before the original is removed,
        /// and then the copy gets its activation time as Date and zeroed Punctual, LateComers and
        /// Others counters. Its V codes and password move with it, and AkeyCount is still 0 from
        /// creation or the last close, so the first mark must use code 0.
        /// </summary>
        private void lenActivateNxtAtt()
        {
            XElement curr = docChildren(ScurrAtt);
            // Constructing an XElement from another makes a deep copy, so removing the original
            // below does not affect it.
            curr.Add(new XElement(docChildren(SNextAtt).Element(SDay)));
            docChildren(SNextAtt).Element(SDay).Remove();
            XElement day = curr.Element(SDay);
            day.SetAttributeValue(SDate, DateTime.Now);
            day.SetAttributeValue(SPunctual, 0);
            day.SetAttributeValue(SLateComers, 0);
            day.SetAttributeValue(SOthers, 0);
            day.SetAttributeValue(SLastModified, DateTime.Now);
            save();
            if (NxtAttActivated != null)
                NxtAttActivated();
            preStatlbl = "Next Attendance Activated";
            prelimStatus = progBarLen;
        }

        /// <summary>
        /// Closes the open day only when every mark is linked to a member. MyTimer_Tick also calls
        /// it on the first tick of a later date.
        /// </summary>
        public void CloseAttendance()
        {
            if (prelimStatus == -1)
            {
                prelimStatus = 0;
                if (unregCount == 0)
                {
                    if (CurrentOngoing)
                    {
                        CurrStatLbl = "Closing Current Attendance";
                        ProgBarVisible = Visibility.Visible;
                        Simple work = new Simple(lenCloseAttendance);
                        currentWork = work.BeginInvoke(null, null);                      
                    }
                    else
                    {
                        Warning = "Open an Attendance before Closing";
                        warningCount = 0;
                        prelimStatus = -1;
                    }
                }
                else
                {
                    Warning = " Register all unregistered members first";
                    warningCount = 0;
                    prelimStatus = -1;
                }
            }
            else
            {
                Warning = "Busy, Try Later";
                warningCount = 0;
            }
        }

        /// <summary>
        /// Turns the open day into permanent records. Each Attendance is copied as a MemAtt under
        /// the active member with the same NameKey, with NameKey swapped for DayKey, and is removed
        /// from CurrAtt. Each active member left without a mark receives an Absent MemAtt with Akey
        /// -1 and raises the day's Others counter. The Day then gets its CloseTime and moves to
        /// PrevAtt, and AkeyCount returns to 0 for the next day.
        /// </summary>
        private void lenCloseAttendance()
        {
            int DayKey = Convert.ToInt32(docChildren(ScurrAtt).Element(SDay).Attribute(SDkey).Value);
            IEnumerable<XElement> pls = from c in docChildren(Smembers).Elements(SMember) where (Convert.ToBoolean(c.Attribute(SStillMem).Value)) select c;
            // Both queries are copied into lists, because the loops remove elements from the
            // document and from Mems while iterating.
            List<XElement> Mems = new List<XElement>(pls);
            IEnumerable<XElement> pls1 = from c in docChildren(ScurrAtt).Descendants(SAttendance) select c;
            List<XElement> NewAtts = new List<XElement>(pls1);
            foreach (XElement ch in NewAtts)
            {
                IEnumerable<XElement> CheckUp = from c in Mems where (c.Attribute(SNameKey).Value == ch.Attribute(SNameKey).Value) select c;
                if (CheckUp.Count() == 1)
                {
                    XElement toIn = CheckUp.First();
                    XElement toAddMemb = new XElement(ch);
                    toAddMemb.Name = SMemAtt;
                    toAddMemb.Attribute(SNameKey).Remove();
                    // ch.Parent is CurrAtt, so this reads the open Day's key. It has to happen
                    // before ch.Remove() detaches the mark.
                    toAddMemb.SetAttributeValue(SDkey, ch.Parent.Element(SDay).Attribute(SDkey).Value);
                    toIn.Add(toAddMemb);
                    // Removing the member from Mems leaves only absentees for the loop below. A
                    // second mark for the same member would then find no match and throw.
                    Mems.Remove(toIn);
                    ch.Remove();
                }
                else
                    if (CheckUp.Count() == 0)
                    {
                        // A mark with NameKey -1, or one whose member is no longer active, ends up
                        // here.
                        throw new Exception("All attendance must be registered before closeing");
                    }
                    else
                    {
                        throw new Exception("Duplication of member NameKey is not Allowed");
                    }
            }
            foreach (XElement fillA in Mems)
            {
                int others = Convert.ToInt32(docChildren(ScurrAtt).Element(SDay).Attribute(SOthers).Value);
                docChildren(ScurrAtt).Element(SDay).SetAttributeValue(SOthers, others + 1);
                XAttribute AkXa = new XAttribute(SAkey, -1);
                XAttribute CtXa = new XAttribute(SContent, "");
                XAttribute STXa = new XAttribute(SStatus, SAbsent);
                XAttribute dkXa = new XAttribute(SDkey, DayKey);
                fillA.Add(new XElement(SMemAtt, AkXa, CtXa, STXa, dkXa));
            }
            XElement C = docChildren(ScurrAtt).Element(SDay);
            C.SetAttributeValue(SCloseTime, DateTime.Now);
            // Remove detaches the Day, which is then added under PrevAtt.
            C.Remove();
            docChildren(SprevAtt).Add(C);
            docChildren(ScurrAtt).SetAttributeValue(SAkeyCount, 0);
            save();
            preStatlbl = "Attendance Closed";
            prelimStatus = progBarLen;
        }

        public delegate void delMA(int BatchCode, int stateCode, string VerificationCode);

        /// <summary>
        /// Records an arrival on the open day. The checks run on the calling thread: the person
        /// must not be marked already, and the code must equal the day's next unused code. Any
        /// exception from these checks, such as no open day or no codes left, becomes a warning and
        /// frees the slot.
        /// </summary>
        public void MarkAttendance(int BatchCode, int stateCode, string VerificationCode)
        {
            if (prelimStatus == -1)
            {
                prelimStatus = 0;
                try
                {
                    if (!AttPreExist(stateCode, BatchCode))
                    {
                        if (Verify(VerificationCode))
                        {
                            CurrStatLbl = "Mark Attendance";
                            ProgBarVisible = Visibility.Visible;
                            delMA work = new delMA(lenMarkAttendance);
                            currentWork = work.BeginInvoke(BatchCode, stateCode, VerificationCode, null, null);
                        }
                        else
                        {
                            Warning = "Wrong Verification Code";
                            warningCount = 0;
                            prelimStatus = -1;
                        }
                    }
                    else
                    {
                        Warning = "This Member has been Marked";
                        warningCount = 0;
                        prelimStatus = -1;
                    }
                }
                catch (Exception S)
                {
                    Warning = S.Message;
                    warningCount = 0;
                    prelimStatus = -1;
                }
            }
            else
            {
                Warning = "Busy, Try Later";
                warningCount = 0;
            }
        }

        /// <summary>
        /// Appends an Attendance with the member's NameKey (or -1), an Akey equal to the current
        /// AkeyCount, the code, the arrival time and a status of Late or Punctual, and increments
        /// the matching counter on the Day. AkeyCount then advances so the next mark needs the next
        /// code: with AkeyCount 0, the mark gets Akey 0 and the count becomes 1.
        /// </summary>
        private void lenMarkAttendance(int BatchCode, int stateCode, string VerificationCode)
        {
            XElement CurAtt = docChildren(ScurrAtt);
            XElement Person;
            int NK = GetNameKey(stateCode, BatchCode);
            int Akk = Convert.ToInt32(CurAtt.Attribute(SAkeyCount).Value);
            XAttribute nameKey = new XAttribute(SNameKey, NK);
            XAttribute akey = new XAttribute(SAkey, Akk);
            XAttribute verification = new XAttribute(SVerification, VerificationCode);
            XAttribute time = new XAttribute(STime, DateTime.Now);
            XAttribute content = new XAttribute(SContent, "");
            XAttribute status;
            prelimStatus = progBarLen / 4;
            if (Late)
            {
                status = new XAttribute(SStatus, SLate);
                int yy = Convert.ToInt32(CurAtt.Element(SDay).Attribute(SLateComers).Value);
                CurAtt.Element(SDay).SetAttributeValue(SLateComers, yy + 1);
                
            }
            else
            {
                status = new XAttribute(SStatus, SPunctual);
                int yy = Convert.ToInt32(CurAtt.Element(SDay).Attribute(SPunctual).Value);
                CurAtt.Element(SDay).SetAttributeValue(SPunctual, yy + 1);
            }

            Person = new XElement(SAttendance, nameKey, akey, verification, time, content, status);
            CurAtt.SetAttributeValue(SAkeyCount, Akk + 1);
            CurAtt.Add(Person);
            prelimStatus = (progBarLen / 4) * 3;
            // An unknown person keeps their batch and state codes in a Value child until AddMember
            // links them through MarkRegistered.
            if (NK == -1)
            {
                XAttribute batchCode = new XAttribute(SBatchCode, BatchCode);
                XAttribute sstateCode = new XAttribute(SStateCode, stateCode);
                Person.Add(new XElement(SValue, batchCode, sstateCode));
                if (UnregAttChanged != null)
                {
                    UnregAttChanged(BatchCode, stateCode);
                }
            }
            save();
            // The counters are dependency properties, so they are refreshed on the UI thread after
            // the save.
            this.Dispatcher.Invoke(new Simple(setAttMarkProperty));
            preStatlbl = "Code " + stateCode + " Attendance Marked";
            prelimStatus = progBarLen;
        }

        public delegate void delANA(int MemLag, string OutFileName);

        /// <summary>
        /// Prepares the next day's codes and writes them to OutFileName. Only one prepared day may
        /// wait in NextAtt at a time. MemLag adds spare codes beyond the number of active members.
        /// </summary>
        public void AddNxtAtt(int MemLag, string OutFileName)
        {
            if (prelimStatus == -1)
            {
                prelimStatus = 0;
                if (!docChildren(SNextAtt).HasElements)
                {
                    CurrStatLbl = "Creating Next Attendance";
                    prelimStatus = 0;
                    ProgBarVisible = Visibility.Visible;
                    delANA work = new delANA(lenAddNxtAtt);
                    currentWork = work.BeginInvoke(MemLag, OutFileName, null,null);                   
                }
                else
                {
                    Warning = "You cant create New Attendance if you have not used previous";
                    // Starting the count at 5 shows this warning for about six ticks instead of
                    // eleven.
                    warningCount = 5;
                    prelimStatus = -1;
                }
            }
            else
            {
                Warning = "Busy, Try Later";
                warningCount = 0;
            }
        }

        /// <summary>
        /// Writes a code sheet and creates the prepared Day together. The password is stored as
        /// base-62 text but written on the sheet as its decimal ToBase value, which is the form
        /// GotPassWord(string) accepts. The Day takes DayCount as its DayKey before the count is
        /// incremented, so the sheet's "Attendance" number equals that key. One five-character code
        /// is generated per active member plus MemLag, numbered on the sheet from 0 in the order
        /// Verify expects.
        /// </summary>
        private void lenAddNxtAtt(int MemLag, string OutFileName)
        {
            // FileMode.Create replaces any existing file at OutFileName.
            using (FileStream file = new FileStream(OutFileName, FileMode.Create))
            using (StreamWriter writer = new StreamWriter(file))
            {
                writer.WriteLine("Attendance created on this day " + DateTime.Now.Date.ToLongDateString() + " @ " + DateTime.Now.ToLongTimeString());
                writer.WriteLine("*********************************************************************************************************************************");
                writer.WriteLine("Attendance " + DayCount);
                writer.Write(SPassword + " ");

                string prt = GenNewVCode(passlen);
                writer.WriteLine(ToBase(prt));
                writer.WriteLine();
                writer.WriteLine();
                prelimStatus = Convert.ToInt32((0.05) * progBarLen);
                int code_len = 5; //code_len should be more than 2 i.e the 62^2
                XAttribute password = new XAttribute(SPassword, prt);
                XAttribute created = new XAttribute(SCreated, DateTime.Now);
                XAttribute DKey = new XAttribute(SDkey, DayCount);
                XAttribute comments = new XAttribute(SComments, "");
                XAttribute modified = new XAttribute(SLastModified, DateTime.Now);

                XElement day;
                day = new XElement(SDay, password, created, DKey, comments, modified);
                XElement theirDay = docChildren(SNextAtt);
                int MCount = MembersCount;

                if (!theirDay.HasElements)
                {
                    theirDay.Add(day); docElement.SetAttributeValue(SDayCount, DayCount + 1);
                }
                else
                {
                    throw new Exception("You cannot create a next Attendance if you have not used the previous");
                }
            
                prelimStatus = Convert.ToInt32((0.1) * progBarLen);
                for (int i = 0; i < (MemLag+MembersCount); i++)
                {
                    prt = GenNewVCode(code_len);
                    theirDay = new XElement(SV, new XAttribute(SValue, prt));
                    day.Add(theirDay);
                    writer.WriteLine(i + ".) ------ " + prt);
                    // The first 10% covers setup, and the remaining 90% is shared across the
                    // codes. With MemLag 2 and 8 members, the fifth code (i = 4) gives 1000 + 0.5
                    // × 9000 = 5500.
                    prelimStatus = Convert.ToInt32(((0.1) * progBarLen) + ((i + 1.0) / (MemLag + MCount)) * (progBarLen) * 9 / 10.0);
                }
                save();
            }
            preStatlbl = "Next Attendance Created";
            prelimStatus = progBarLen;
        }

        /// <summary>
        /// Builds the empty skeleton: root counters at 0, the given name in CDSName, and the five
        /// sections, with CurrAtt's AkeyCount at 0. Every accessor in this class assumes these
        /// sections exist.
        /// </summary>
        private void CreateNewXdoc(string CdsName)
        {
            appDocument = new XDocument();
            XAttribute NC = new XAttribute(SNameCount, 0);
            XAttribute DC = new XAttribute(SDayCount, 0);
            XAttribute BC = new XAttribute(SBatchCount, 0);
            XAttribute CX = new XAttribute(SCDSName, CdsName);
            
            appDocument.Add(new XElement(SEAttendance, NC, DC, BC, CX));
            XElement EDoc = appDocument.Element(SEAttendance);
            XAttribute AC = new XAttribute(SAkeyCount, 0);
            
            EDoc.Add(new XElement(Smembers), new XElement(SprevAtt), new XElement(ScurrAtt, AC), new XElement(SNextAtt), new XElement(SBatches));
        }
        /// <summary>
        /// Returns object so that Dispatcher.Invoke can hand back BYearLst, which callers cast to
        /// bYearList.
        /// </summary>
        public delegate object myyears();
    }
}
