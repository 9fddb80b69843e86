/*
 * Describes one view in a multi-view layout: a display name, the UID of the account it shows,
 * whether it is the primary view, whether it connects automatically, and its position and size as
 * doubles. Every setter stores its value and raises PropertyChanged with the property's name, so
 * bound controls follow edits. A new instance sits at 50,50 and is 200 by 200.
 */
using System.ComponentModel;

using CommunityToolkit.Mvvm.ComponentModel;

using DORTALOR.Api.Model;
using System.Net.WebSockets;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

namespace DORTALOR
{
    public class MultiBoxDetails : INotifyPropertyChanged
    {
        private string _name;
        public string Name
        {
            get { return _name; }
            set
            {
                // These setters raise the notice even when the value is unchanged, unlike the
                // SetProperty setters in LauncherAccount.
                _name = value;
                RaisePropertyChanged();
            }
        }
        private string _accountUID;
        public string AccountUID
        {
            get { return _accountUID; }
            set
            {
                _accountUID = value;
                RaisePropertyChanged();
            }
        }
        private bool _isPrimaryView;
        public bool IsPrimaryView
        {
            get { return _isPrimaryView; }
            set
            {
                _isPrimaryView = value;
                RaisePropertyChanged();
            }
        }
        /// <summary>
        /// Not set in the constructor, so it starts false.
        /// </summary>
        private bool _autoConnect;
        public bool AutoConnect
        {
            get { return _autoConnect; }
            set
            {
                _autoConnect = value;
                RaisePropertyChanged();
            }
        }
        private double _x;
        public double X
        {
            get { return _x; }
            set
            {
                _x = value;
                RaisePropertyChanged();
            }
        }
        private double _y;
        public double Y
        {
            get { return _y; }
            set
            {
                _y = value;
                RaisePropertyChanged();
            }
        }
        private double _width;
        public double Width
        {
            get { return _width; }
            set
            {
                _width = value;
                RaisePropertyChanged();
            }
        }
        private double _height;
        public double Height
        {
            get { return _height; }
            set
            {
                _height = value;
                RaisePropertyChanged();
            }
        }
        public MultiBoxDetails()
        {
            Name = "";
            AccountUID = "";
            IsPrimaryView = false;
            X = 50;
            Y = 50;
            Width = 200;
            Height = 200;
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// CallerMemberName fills caller with the calling property's name, so each setter's notice
        /// carries the right name without a literal string.
        /// </summary>
        private void RaisePropertyChanged([CallerMemberName] string caller = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(caller));
            }
        }
    }

}
