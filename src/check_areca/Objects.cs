/*
 * Plain data holders for the records Main parses from the tool output, one object per controller,
 * RAID set, volume and physical disk. Main creates each with its empty constructor and pushes it
 * on a stack. It then fills the properties from the following text lines before grading and
 * printing them. Numeric fields that are never parsed stay 0 and text fields stay null.
 */
using System;

namespace check_areca
{
    /// <summary>
    /// One hardware monitor section. Temperatures are whole degrees Celsius and the fan speed is in
    /// RPM, as Main prints them. Main grades all three numbers against fixed thresholds, so a fan
    /// speed left at 0 counts as critical.
    /// </summary>
    class Controller
    {
        private int _cpu_temp;
        private int _controller_temp;
        private int _cpu_fan;
        /// <summary>
        /// Kept as raw text and only displayed.
        /// </summary>
        private string _battery;

        public Controller() { }

        public int CPU_Temp
        {
            get { return _cpu_temp; }
            set { _cpu_temp = value; }
        }

        public int Controller_Temp
        {
            get { return _controller_temp; }
            set { _controller_temp = value; }
        }

        public int CPU_FAN
        {
            get { return _cpu_fan; }
            set { _cpu_fan = value; }
        }

        public string Battery
        {
            get { return _battery; }
            set { _battery = value; }
        }

    }

    /// <summary>
    /// One RAID set row; Index is the row's leading number and labels the set's alert.
    /// </summary>
    class RaidSet
    {


        private int _index;
        private string _name;
        private int _disks;
        /// <summary>
        /// Kept as the text word read from the row, unit included, because it is only displayed.
        /// </summary>
        private string _size;
        /// <summary>
        /// Main compares this exactly with 'Normal'; any other text makes the run critical.
        /// </summary>
        private string _state;

        public RaidSet()
        { }

        public int Index
        {
            get { return _index; }
            set { _index = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public int Disks
        {
            get { return _disks; }
            set { _disks = value; }
        }

        public string Size
        {
            get { return _size; }
            set { _size = value; }
        }

        public string State
        {
            get { return _state; }
            set { _state = value; }
        }




    }

    /// <summary>
    /// One volume row. RaidName holds the RAID set name column, but Main never looks it up against
    /// the parsed RAID sets.
    /// </summary>
    class Volume
    {


        private int _index;
        private string _name;
        private string _raidName;
        private string _level;
        private string _size;
        private string _channel;
        /// <summary>
        /// Graded like RaidSet.State: anything but exactly 'Normal' is critical.
        /// </summary>
        private string _state;

        public Volume()
        { }

        public int Index
        {
            get { return _index; }
            set { _index = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string RaidName
        {
            get { return _raidName; }
            set { _raidName = value; }
        }

        public string Level
        {
            get { return _level; }
            set { _level = value; }
        }

        public string Size
        {
            get { return _size; }
            set { _size = value; }
        }

        public string Channel
        {
            get { return _channel; }
            set { _channel = value; }
        }

        public string State
        {
            get { return _state; }
            set { _state = value; }
        }


    }

    /// <summary>
    /// One physical disk row. Every field is display-only and never affects the exit code, and Enc
    /// and Slot stay as the raw words read from the row.
    /// </summary>
    class PhyDisk
    {
        private int _index;
        private string _enc;
        private string _slot;
        private string _modelName;
        private string _capacity;
        /// <summary>
        /// Everything from column 58 to the end of the row, trimmed.
        /// </summary>
        private string _usage; 

        public PhyDisk()
        { }

        public int Index
        {
            get { return _index; }
            set { _index = value; }
        }

        public string Enc
        {
            get { return _enc; }
            set { _enc = value; }
        }

        public string Slot
        {
            get { return _slot; }
            set { _slot = value; }
        }

        public string ModelName
        {
            get { return _modelName; }
            set { _modelName = value; }
        }

        public string Capacity
        {
            get { return _capacity; }
            set { _capacity = value; }
        }

        public string Usage
        {
            get { return _usage; }
            set { _usage = value; }
        }

    }


}
