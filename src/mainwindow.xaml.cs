/*
 * Connects a WPF window to the shared EAttendance resource, which holds the members, batches and
 * attendance days, and keeps the controls in step with it. Events raised by EAttendance are passed
 * through Dispatcher.Invoke to refresh methods that rebind the unregistered list, the batch combos
 * and the calendar. Member registration uses a cascade of combos: picking a year fills the batch
 * combo, and picking a batch fills the stream combo. The calendar blacks out every date except the
 * recorded attendance days. Picking one of those days loads that day's member list, which is then
 * narrowed by the status toggle buttons. Tab changes are guarded by password prompts, and the
 * Marking and programm flags record what has been granted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.IO;
namespace E_Atttendance_2
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Taken from the window resources in the constructor. Every handler reads and changes data
        /// only through this object.
        /// </summary>
        private EAttendance myAttendance;
        /// <summary>
        /// A snapshot of UnregisteredAtt, rebuilt by InvalidateUnregistered. The search box falls
        /// back to it whenever its text is not a number.
        /// </summary>
        private AttendanceList unregList;
        /// <summary>
        /// The last calendar date that was accepted. The default DateTime (MinValue) means no date
        /// is selected. InvalidateUnregistered reselects this date, and the export heading prints
        /// it.
        /// </summary>
        private DateTime calendarSelected;
        Microsoft.Win32.OpenFileDialog openDialog;
        Microsoft.Win32.SaveFileDialog saveDialog;
        /// <summary>
        /// Set while an attendance is ongoing and the Mark Attendance tab has been selected. While
        /// it is true, leaving that tab needs the current attendance password. It is cleared only
        /// when GotPassWord accepts that password.
        /// </summary>
        private bool Marking = false;
        /// <summary>
        /// Set to true when the programmer password is accepted, and reset to false whenever a
        /// selection change finds the Programmer tab not selected.
        /// </summary>
        private bool programm = false;
        /// <summary>
        /// Wraps the parameterless refresh methods so they can be passed to Dispatcher.Invoke.
        /// </summary>
        private delegate void mySimple(); 

        /// <summary>
        /// InitializeComponent must run first, because FindResource and every named control depend
        /// on it. The cast assumes the "MyAttendance" resource is an EAttendance. The unregistered
        /// list is loaded at startup only when an attendance is already ongoing.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            myAttendance = (EAttendance)this.FindResource("MyAttendance");
            myAttendance.UnregAttChanged += new EAttendance.AttMarkedEventHandler(MyAttendance_AttMarked);
            myAttendance.NxtAttActivated += new EAttendance.Simple(MyAttendance_NxtAttActivated);
            myAttendance.NewBatchAdded += new EAttendance.Simple(MyAttendance_NewBatchAdded);
            myAttendance.NewDocCreated += new EAttendance.Simple(MyAttendance_NewDocCreated);
            InvalidateBatchCombos();
            blackListCalendar();
            saveDialog = new Microsoft.Win32.SaveFileDialog();
            openDialog = new Microsoft.Win32.OpenFileDialog();
            MyCalendar.SelectionMode = System.Windows.Controls.CalendarSelectionMode.SingleDate;
            if (myAttendance.CurrentOngoing)
                InvalidateUnregistered();
        }

        /// <summary>
        /// Resetting calendarSelected to the default value stops InvalidateUnregistered from
        /// reselecting a date from the previous document. Dispatcher.Invoke runs each refresh on
        /// the UI thread and blocks until it finishes, so the three refreshes happen in the order
        /// written.
        /// </summary>
        void MyAttendance_NewDocCreated()
        {
            calendarSelected = new DateTime();
            MyCalendar.SelectedDate = null;
            this.Dispatcher.Invoke(new mySimple(InvalidateUnregistered));
            this.Dispatcher.Invoke(new mySimple(InvalidateBatchCombos));
            this.Dispatcher.Invoke(new mySimple(ClearNewMemberBoxes));
        }

        /// <summary>
        /// StartPassWord sets Marking if the Mark tab is already open when the attendance is
        /// activated. The blackout ranges are then rebuilt from the current Days list.
        /// </summary>
        void MyAttendance_NxtAttActivated()
        {
            this.Dispatcher.Invoke(new mySimple(StartPassWord));
            this.Dispatcher.Invoke(new mySimple(blackListCalendar));
        }

        void MyAttendance_NewBatchAdded()
        {
            this.Dispatcher.Invoke(new mySimple(InvalidateBatchCombos));
        }

        /// <summary>
        /// The whole unregistered list is rebuilt and the registration form is emptied. This
        /// happens whatever batch and state code were passed in.
        /// </summary>
        void MyAttendance_AttMarked(int BatchCode, int StateCode)
        {
            this.Dispatcher.Invoke(new mySimple(InvalidateUnregistered));
            this.Dispatcher.Invoke(new mySimple(ClearNewMemberBoxes));
        }

        /// <summary>
        /// After the year and batch lists are rebound, the batch and stream combos are hidden. This
        /// makes the registration cascade start again from the year combo.
        /// </summary>
        void InvalidateBatchCombos()
        {
            cmbRegYear.DataContext = myAttendance.BYearLst;
            cmbBatches.DataContext = myAttendance.BatchLst;
            cmbRegBatch.Visibility = System.Windows.Visibility.Collapsed;
            cmbRegStream.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Clearing SelectedDate and then setting it back to the same date forces
        /// SelectedDatesChanged to fire again. That reloads AttBDayLst for the date and reapplies
        /// the filter, so the day list shows the new marks. AddDays(0) gives back the same date.
        /// </summary>
        void InvalidateUnregistered()
        {
            unregList = new AttendanceList(myAttendance.UnregisteredAtt);
            lstUnregAtt.DataContext = unregList;
            lstUnregAtt.DisplayMemberPath = "GetEkNumber";
            if (calendarSelected != new DateTime())
            {
                MyCalendar.SelectedDate = null;
                MyCalendar.SelectedDate = calendarSelected.AddDays(0);
            }
        }

        private void AddMember_Clicked(object sender, RoutedEventArgs e)
        {
            try
            {
                // If no stream is selected, s is null and s.BatchCode throws. The catch below
                // reports this together with any bad state code. The form is not cleared here;
                // that happens only in the UnregAttChanged and NewDocCreated handlers.
                Stream s = (Stream)cmbRegStream.SelectedItem;
                int c = Convert.ToInt32(txtRegStateCode.Text);
                myAttendance.AddMember(txtRegSurname.Text, txtRegFirstName.Text, txtRegOtherName.Text, txtRegPhoneNumber.Text, c, s.BatchCode);
            }
            catch (Exception S)
            {
                MessageBox.Show("Invalid inputs \n" + S.Message, "Error while Adding New Member", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        void ClearNewMemberBoxes()
        {
            txtRegSurname.Text = "";
            txtRegFirstName.Text = "";
            txtRegOtherName.Text = "";
            txtRegPhoneNumber.Text = "";
            txtRegStateCode.Text = "";
        }

        private void btnProgAddBatch_Clicked(object sender, RoutedEventArgs e)
        {
            try
            {
                short y = Convert.ToInt16(txtProgABYear.Text);
                // Convert.ToChar needs exactly one character, so "a" becomes 'A', while "ab" or an
                // empty box throws FormatException. Convert.ToByte limits the stream to 0–255, and
                // "300" throws OverflowException. The catch reports both cases.
                char b = char.ToUpper(Convert.ToChar(txtProgABBatch.Text));
                byte s = Convert.ToByte(txtProgABStream.Text);
                myAttendance.AddBatch(y, b, s);
            }
            catch (Exception S)
            {
                MessageBox.Show("Invalid inputs \n" + S.Message, "Error while Adding New Batch", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void cmbRegYear_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selecting a year shows the batch combo and hides the stream combo. A stream chosen
            // under an earlier batch therefore cannot remain visible.
            bYear by = (bYear)cmbRegYear.SelectedItem;
            if (by != null)
            {
                cmbRegBatch.DataContext = by.Content;
                cmbRegBatch.Visibility = Visibility.Visible;
                cmbRegStream.Visibility = Visibility.Collapsed;
            }
        }

        private void cmbRegBatch_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Batch B = (Batch)cmbRegBatch.SelectedItem;
            if (B != null)
            {
                cmbRegStream.DataContext = B.Content;
                cmbRegStream.Visibility = Visibility.Visible;
            }
        }

        private void btnCreateNxtAttendance_MouseUp(object sender, MouseButtonEventArgs e)
        {

            // A new attendance can be prepared only when none is already waiting. The lag value is
            // parsed before the dialog opens, so a bad value stops the process before any file is
            // chosen.
            if (!myAttendance.NextReady)
            {
                try
                {
                    int c = Convert.ToInt32(txtMemLag.Text);

                    saveDialog.Title = "Select where to save the Verification File for the New Attendance";
                    saveDialog.DefaultExt = ".txt";
                    saveDialog.Filter = "Text Files (*.txt)|*.txt|All Files (*.*)|*.*";
                    saveDialog.AddExtension = true;
                    // If the last chosen verification file still exists, the suggested name
                    // becomes "N", then the day and month with no zero padding, then the last two
                    // digits of the year, in the same folder. Cancelling the dialog creates
                    // nothing.
                    if (File.Exists(saveDialog.FileName))
                    {
                        string d = Path.GetDirectoryName(saveDialog.FileName);
                        DateTime n = DateTime.Now;
                        saveDialog.FileName = Path.Combine(d, "N" + n.Day + "" + n.Month + "" + n.Year.ToString().Substring(2));
                    }
                    bool? r = saveDialog.ShowDialog();
                    if (r == true)
                        myAttendance.AddNxtAtt(c, saveDialog.FileName);
                }
                catch (Exception S)
                {
                    MessageBox.Show("Invalid inputs \n" + S.Message, "Error while Creating Next Attendance", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            else
                myAttendance.Warn("Use the previously Created Attendance", 0);
        }

        private void tabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The programmer password is accepted only when the typed text parses as an int equal
            // to ToB(pm.pass). On failure or cancel, selection moves back to the Mark tab if
            // Marking is set, otherwise to ByDate. That selection change runs this handler again.
            if (TabProgrammer.IsSelected)
            {
                PasswordManager pm = new PasswordManager();
                pm.attendance = myAttendance;
                pm.setLabel();
                bool? res = pm.ShowDialog();
                if (res == true)
                {
                    int i = myAttendance.ToB(pm.pass);
                    int entered;
                    if (int.TryParse(pm.passwordBox.Password, out entered) && entered == i)
                        programm = true;
                    else
                    {
                        myAttendance.Warn("Programmer Access Denied", 0);
                        if (Marking)
                            TabMarkAtt.IsSelected = true;
                        else
                            ByDate.IsSelected = true;
                    }
                }
                else
                {
                    myAttendance.Warn("Programmer Access Denied", 0);
                    if (Marking)
                        TabMarkAtt.IsSelected = true;
                    else
                        ByDate.IsSelected = true;
                }
                // The dialog's password box is emptied whatever the outcome.
                pm.passwordBox.Password = "";
            }
            else
                programm = false;
            // While an attendance is ongoing, selecting the Mark tab sets Marking. Leaving the tab
            // while Marking is set opens a password prompt. Only an explicit false result counts
            // as cancel and sends the user back with a warning. A wrong password also sends the
            // user back, but without a warning. The right password clears Marking, so later tab
            // changes go through freely.
            if (myAttendance.CurrentOngoing)
            {
                if (TabMarkAtt.IsSelected)
                    Marking = true;
                else if (Marking)
                {
                    myAttendance.Warn("Access Reserved to Admin only", 0);
                    PasswordManager pk = new PasswordManager();
                    pk.textBlock.Text = "Enter the Password for the Current Attendance";
                    bool? ck = pk.ShowDialog();
                    if (ck == false)
                    {
                        TabMarkAtt.IsSelected = true;
                        myAttendance.Warn("Administrative Access Denied", 0);
                    }
                    else
                    {
                        if (myAttendance.GotPassWord(pk.passwordBox.Password))
                        {
                            Marking = false;
                            myAttendance.Warn("Adminstrative Access Granted", 0);
                        }
                        else
                        {
                            TabMarkAtt.IsSelected = true;
                        }
                        pk.passwordBox.Password = "";
                    }
                }

            }

        }

        /// <summary>
        /// Run after the next attendance is activated. It turns on the Marking guard only if the
        /// user is already on the Mark tab.
        /// </summary>
        void StartPassWord()
        {
            if (TabMarkAtt.IsSelected)
                Marking = true;
        }
       
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Checking the item raises MISeeMem_Checked, so the window opens showing all members.
            MISeeMem.IsChecked = true;
        }

        private void btnActivateAtt_Click(object sender, RoutedEventArgs e)
        {
            // Activation needs a prepared attendance and a password that GotPassWord accepts. Any
            // exception from the check or from the activation is shown as one generic message.
            if (myAttendance.NextReady)
            {
                PasswordManager p = new PasswordManager();
                bool? t = p.ShowDialog();
                if (t == true)
                {
                    try
                    {
                        if (myAttendance.GotPassWord(p.passwordBox.Password))
                        {
                            myAttendance.ActivateNxtAtt();
                        }
                        else
                        {
                            MessageBox.Show("Wrong PassWord");
                        }
                        p.passwordBox.Password = "";
                    }
                    catch
                    {
                        MessageBox.Show("Cannot Activate Attendance");
                    }
                }
            }
            else
                MessageBox.Show("Create Attendance first");
        }

        private void btnMarkAttendance_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Batch c = (Batch)cmbBatches.SelectedItem;
                Stream stream;
                // The radio buttons choose the batch's stream whose Value is 1 or 2. First()
                // throws if the batch has no such stream, a missing batch selection throws
                // NullReferenceException, and leaving both radios unchecked throws explicitly. All
                // three cases are reported by the catch.
                if (radStream1.IsChecked == true)
                {
                    var y = from t in c.Content
                            where t.Value == 1
                            select t;
                    stream = y.First();
                }
                else if (radStream2.IsChecked == true)
                {
                    var y = from t in c.Content
                            where t.Value == 2
                            select t;
                    stream = y.First();
                }
                else
                    throw new Exception();

                myAttendance.MarkAttendance(stream.BatchCode, Convert.ToInt32(txtStateCode.Text), txtVerificationCode.Text);
                // The list is refreshed and the inputs are cleared only after MarkAttendance
                // returns without throwing. After an error, the user can correct the entries and
                // try again.
                InvalidateUnregistered();
                txtStateCode.Text = "";
                txtVerificationCode.Text = "";
            }
            catch (Exception S)
            {
                MessageBox.Show("Invalid inputs \n" + S.Message, "Error while Marking Attendance", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void BtnCloseAttendance_Click(object sender, RoutedEventArgs e)
        {
            myAttendance.CloseAttendance();
        }

        private void lstUnregAtt_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Attendance A = (Attendance)lstUnregAtt.SelectedItem;
            if (A != null)
            {
                // The three parents of the attendance's batch code are selected from the top down.
                // Setting the year raises cmbRegYear_SelectionChanged at once, which rebinds the
                // batch combo before its item is set. The batch works the same way for the stream
                // combo, so this order must be kept.
                Stream s = myAttendance.GetStream(A.BatchCode);
                Batch b = myAttendance.GetBatch(A.BatchCode);
                bYear Y = myAttendance.GetYear(A.BatchCode);
                cmbRegYear.SelectedItem = Y;
                cmbRegBatch.SelectedItem = b;
                cmbRegStream.SelectedItem = s;
                txtRegStateCode.Text = Convert.ToString(A.StateCode);
            }
        }

        /// <summary>
        /// This is date-view mode. The closing controls are shown and the blackouts are rebuilt.
        /// The by-date list is bound only if a date is already selected.
        /// </summary>
        private void MISeeMem_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            ClosePanel.Visibility = System.Windows.Visibility.Visible;
            CloseGrid.Visibility = System.Windows.Visibility.Visible;
            CloseGrid2.Visibility = System.Windows.Visibility.Visible;
            blackListCalendar();
            if (MyCalendar.SelectedDate.HasValue)
            {
                txtListLabel.Text = "Attendance for " + MyCalendar.SelectedDate.Value.ToLongDateString();
                lstMemAtt.DataContext = myAttendance.AttBDayLst;
            }
            else
            {
                txtListLabel.Text = "Attendance Showing Mode";
            }
        }

        /// <summary>
        /// This is all-members mode. The closing controls are hidden and the full member list is
        /// bound.
        /// </summary>
        private void MISeeMem_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            CloseGrid.Visibility = System.Windows.Visibility.Collapsed;
            CloseGrid2.Visibility = System.Windows.Visibility.Collapsed;
            ClosePanel.Visibility = System.Windows.Visibility.Collapsed;
            txtListLabel.Text = "List of All Members";
            lstMemAtt.DataContext = myAttendance.MemberLst;
        }

        /// <summary>
        /// Blacks out the gaps between consecutive entries of Days, taken in list order, plus
        /// everything before the first entry and after the last. For days 10 and 17 of one month,
        /// the blacked-out ranges run up to the 9th, from the 11th to the 16th, and from the 18th
        /// onward. If Days is empty, only the range starting the day after DateTime.MinValue is
        /// added.
        /// </summary>
        void blackListCalendar()
        {
            MyCalendar.BlackoutDates.Clear();
            DateTime b = DateTime.MinValue;
            List<DateTime> l = myAttendance.Days;
            CalendarDateRange c;
            int i = 0;
            foreach (DateTime d in l)
            {
                if (i == 0)
                {
                    b = d;
                    c = new CalendarDateRange(DateTime.MinValue, d.AddDays(-1));
                }
                else
                {
                    c = new CalendarDateRange(b.AddDays(1), d.AddDays(-1));
                    b = d;
                }
                MyCalendar.BlackoutDates.Add(c);
                i++;
            }
            // Any exception while adding the final open-ended range is swallowed. Dates after the
            // last recorded day then stay selectable.
            try
            {
                DateTime d1 = b.AddDays(1);
                CalendarDateRange c2;
                c2 = new CalendarDateRange(d1, DateTime.MaxValue.Date);
                MyCalendar.BlackoutDates.Add(c2);
            }
            catch { }
            // Any one-day range whose date is itself a recorded day is removed, so recorded days
            // stay selectable. The ranges are gathered first because removing items from a
            // collection during foreach throws.
            List<CalendarDateRange> myDates = new List<CalendarDateRange>();
            foreach (CalendarDateRange cdr in MyCalendar.BlackoutDates)
            {
                if (cdr.Start.Date == cdr.End.Date && l.Contains(cdr.Start.Date))
                {
                    myDates.Add(cdr);
                }
            }
            foreach (CalendarDateRange cd in myDates)
            {
                MyCalendar.BlackoutDates.Remove(cd);
            }

        }

        private void MyCalendar_SelectedDatesChanged(object sender, SelectionChangedEventArgs e)
        {
            if (MyCalendar.SelectedDate.HasValue)
            {
                // Null and blacked-out selections are ignored. An accepted date loads that day's
                // members through GetDayKey, or an empty MemberList if the date is not a recorded
                // day. The list is then rebound and filtered.
                if (!MyCalendar.BlackoutDates.Contains(MyCalendar.SelectedDate.Value))
                {
                    calendarSelected = MyCalendar.SelectedDate.Value;
                    if (myAttendance.Days.Contains(calendarSelected.Date))
                        myAttendance.AttBDayLst = myAttendance.CurrMembers(myAttendance.GetDayKey(calendarSelected));
                    else
                        myAttendance.AttBDayLst = new MemberList();
                    lstMemAtt.DataContext = myAttendance.AttBDayLst;
                    filter();
                }
            }
        }

        private void MICreateNew_Click(object sender, RoutedEventArgs e)
        {
            saveDialog.Title = "Where Do you want the new File to be saved";
            saveDialog.DefaultExt = ".nyscds";
            saveDialog.Filter = "NYSC CDS Attendance documents(.nyscds)|*.nyscds|All Files|*.*";
            saveDialog.AddExtension = true;
            bool? r = saveDialog.ShowDialog();
            if(r==true)
            {
                myAttendance.CreateNew(saveDialog.FileName, "EDU-ICT");
                // Setting the flag to false and then true forces a Checked event, and an Unchecked
                // event too if the flag was true. Either way, the window ends in all-members mode
                // for the new document.
                MISeeMem.IsChecked = false;
                MISeeMem.IsChecked = true;
            }
        
        }

        private void MIOpenFile_Click(object sender, RoutedEventArgs e)
        {
            openDialog.Title = "Open The Attendance File To Be Loaded";
            openDialog.DefaultExt = ".nyscds";
            openDialog.Filter = "NYSC CDS Attendance documents (*.nyscds)|*.nyscds|All Files (*.*)|*.*";
            bool? q =openDialog.ShowDialog();
            if (q == true)
            {
                try
                {
                    // Load errors are shown in a message box. The view is switched only after a
                    // file loads successfully.
                    myAttendance.load(openDialog.FileName);
                    MISeeMem.IsChecked = false;
                    MISeeMem.IsChecked = true;
                }
                catch (Exception S)
                {
                    MessageBox.Show("Cannot Open File \n" + S.Message, "Error while Opening File", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        private void Grid_GotFocus(object sender, RoutedEventArgs e)
        {
           
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        void filter()
        {
            System.Windows.Data.ListCollectionView lcv = System.Windows.Data.CollectionViewSource.GetDefaultView(lstMemAtt.ItemsSource) as System.Windows.Data.ListCollectionView;
            if (lcv != null)
            {
                lcv.Filter = null;
                int I = lcv.Count;
                lcv.Filter = new Predicate<object>(FilterContent);
                txtListLabel.Text = "Showing " + lcv.Count + " out of " + I;
            }
        }

        /// <summary>
        /// Members with no attendance always pass. A member with attendance passes only when its
        /// Status is Late, Punctual or Absent and the matching toggle is checked. For example, a
        /// Late member with tgbLateComer unchecked reaches the break and returns false. Any other
        /// status returns false.
        /// </summary>
        bool FilterContent(object toTest)
        {
            Member itemAsPerson = (Member)toTest;
            if (itemAsPerson.HasAttendance)
                switch (itemAsPerson.MyAttendanceA.Status)
                {
                    case ("Late"):
                        if (tgbLateComer.IsChecked.Value)
                            return true;
                        break;
                    case ("Punctual"):
                        if (tgbPunctual.IsChecked.Value)
                            return true;
                        break;
                    case ("Absent"):
                        if (tgbAbsent.IsChecked.Value)
                            return true;
                        break;
                    default:
                        break;
                }
            else
                return true;

            return false;
        }

        private void btnFilter_Click(object sender, RoutedEventArgs e)
        {
            filter();
        }

        private void MIExportList_Click(object sender, RoutedEventArgs e)
        {
            // Export runs only when the list is non-empty and bound to the by-date list. This is
            // tested by reference, so all-members mode never exports. Because lstMemAtt.Items
            // follows the view's filter, only the rows on screen are written.
            if (lstMemAtt.Items.Count > 0 && lstMemAtt.DataContext == myAttendance.AttBDayLst)
            {
                myAttendance.Warn("Writing To external", 0);
                saveDialog.Title = "Where Do you want the new File to be saved";
                saveDialog.DefaultExt = ".txt";
                saveDialog.Filter = "Text Files (*.txt)|*.txt|All Files|*.*";
                saveDialog.AddExtension = true;
                bool? r = saveDialog.ShowDialog();
                if (r == true)
                {
                    FileStream f = new FileStream(saveDialog.FileName, FileMode.Create);
                    StreamWriter myHand = new StreamWriter(f);
                    Member m;
                    myHand.WriteLine("******************************************************************************");
                    myHand.WriteLine("Attendance record for " + calendarSelected.ToShortDateString());
                    myHand.WriteLine();
                    myHand.WriteLine();
                    // Writes one semicolon-separated header row, then one row per member with a
                    // running serial number that starts at 1.
                    myHand.Write("S/N;");
                    myHand.Write("Name;");
                    myHand.Write("EK Number;");
                    myHand.Write("Verification Code;");
                    myHand.Write("Time Of Arrival;");
                    myHand.WriteLine("Punctuality Status");
                    int i = 0;
                    foreach (var t in lstMemAtt.Items)
                    {
                        m = (Member)t;
                        i++;
                        myHand.Write(i + ";");
                        myHand.Write(m.SurName + " " + m.FirstName + ";");
                        myHand.Write(m.MyStreamA.EKNumber(m.StateCode) + ";");
                        myHand.Write(m.MyAttendanceA.verification + ";");
                        myHand.Write(m.TimeInfor + ";");
                        myHand.WriteLine(m.Status);
                    }
                    myHand.Close();
                }
                // This warning is shown even when the save dialog was cancelled.
                myAttendance.Warn("External List Created", 6);
            }
        }

        private void txtStateCode_TextChanged(object sender, TextChangedEventArgs e)
        {
            // An empty box returns quietly. Otherwise the text must parse as an int, and a failure
            // or any later exception shows the "Invalid StateCode" warning.
            if (txtStateCode.Text == "")
                return;
            try
            {
                int i = Convert.ToInt32(txtStateCode.Text);
                MemberList M = myAttendance.EkNumMembers(i);
                    // The batch and stream radio are preselected only for a single match. A stream
                    // Value other than 1 selects the second radio. No match and several matches
                    // give different warnings.
                    if (M.Count == 1)
                    {
                        cmbBatches.SelectedItem = myAttendance.GetBatch(M.First().MyBatchcode);
                        Stream s = myAttendance.GetStream(M.First().MyBatchcode);
                        if (s.Value  == 1)
                            radStream1.IsChecked = true;
                        else
                            radStream2.IsChecked = true;
                        myAttendance.Warn("Instance Found "+M.First().Heading,5);
                    }
                    else if (M.Count == 0)
                        myAttendance.Warn("There is no Instance of the state Code",8);
                    else
                        myAttendance.Warn("There are " + M.Count + " instance of the stateCode",4);
            }
            catch
            {   myAttendance.Warn("Invalid StateCode",7);}
        }

        private void txtSearchLst_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Numeric text shows the attendances of the matching unregistered members. The
                // projection is a LINQ query that runs again each time the list enumerates it.
                // Empty or non-numeric text makes the conversion throw, which restores the full
                // snapshot.
                int i = Convert.ToInt32(txtSearchLst.Text);
                MemberList M = myAttendance.UnregMembers(i);
                lstUnregAtt.DataContext = from m in M select m.MyAttendanceA;
            }
            catch
            {
                lstUnregAtt.DataContext = unregList;
            }
        }



    }
}
