/*
 * Holds display rows for a computer's details, grouped under headings for a grouped list.
 * ComputerDetailList and ComputerDetailLaps are plain rows with a title and subtitle, the latter
 * with an extra flag. ComputerDetailListList is itself a collection of rows with a Heading, and
 * its MenuItems property holds the groups to show. Either setMenuItems overload replaces MenuItems
 * with a single "Details" group and raises PropertyChanged.
 */
using meltaza.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace meltaza.Views.Computers
{
    public class ComputerDetailList
    {
        public string Title { get; set; }
        public string Subtitle { get; set; }
    }

    public class ComputerDetailLaps
    {
        public string Title { get; set; }
        public string Subtitle { get; set; }
        public bool ThreeDots { get; set; }
    }

    public class ComputerDetailListList : ObservableCollection<ComputerDetailList>
    {
        private string _heading;
        private ObservableCollection<ComputerDetailListList> _menuItems;

        public string Heading
        {
            get { return _heading; }
            set { _heading = value; }
        }

        /// <summary>
        /// Starts as an empty delegate so the MenuItems setter can raise the event without a null
        /// check, even when nothing has subscribed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };
        public ObservableCollection<ComputerDetailListList> MenuItems {
            get { return _menuItems; }
            set
            {
                _menuItems = value;
                PropertyChanged(this, new PropertyChangedEventArgs("MenuItems"));
            }
        }

        public ComputerDetailListList()
        {
        }

        /// <summary>
        /// Copies the source rows into this collection and uses the name as the group heading.
        /// </summary>
        public ComputerDetailListList(string name, IEnumerable<ComputerDetailList> source) : base(source)
        {
            Heading = name;
        }

        public void setMenuItems()
        {
            MenuItems = new ObservableCollection<ComputerDetailListList>();
            MenuItems.Add(new ComputerDetailListList("Details", new List<ComputerDetailList>
                {
                    new ComputerDetailList {Title = "Asset Name", Subtitle = "Asset Name"},
                    new ComputerDetailList {Title = "Asset Name", Subtitle = "Asset Name"}
                }));
        }

        /// <summary>
        /// Each row puts the model's value in Title and its label in Subtitle. A null ud throws
        /// NullReferenceException on the first property read, while null property values just give
        /// rows with a null Title.
        /// </summary>
        public void setMenuItems(ComputerDetailModel ud)
        {
            MenuItems = new ObservableCollection<ComputerDetailListList>();
            MenuItems.Add(new ComputerDetailListList("Details", new List<ComputerDetailList>
                {
                    new ComputerDetailList {Title = ud.DNSHostName, Subtitle = "DNS Name"},
                    new ComputerDetailList {Title = ud.Description, Subtitle = "Description"},
                    new ComputerDetailList {Title = ud.OperatingSystem, Subtitle = "Operating System"},
                    new ComputerDetailList {Title = ud.OperatingSystemVersion, Subtitle = "Operating System Version"},
                    new ComputerDetailList {Title = ud.OperatingSystemServicePack, Subtitle = "Operating System Service Pack"},
                }));
        }
    }
}
