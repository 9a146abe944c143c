/*
 * Event data that carries a named variable and its value from a remote unit, together with the
 * unit and an optional network endpoint.
 */
using System;

namespace WpfApp3
{
    public class rn_v1_var_EventArgs : EventArgs
    {
        public RemoteUnit _rn { get; set; }
        /// <summary>
        /// The constructor does not set this; it stays null unless a caller assigns it.
        /// </summary>
        public System.Net.IPEndPoint RemoteEndPoint
        {
            get;
            set;
        }

        public string Var_Val
        {
            get;
            set;
        }

        public string Var_Name
        {
            get;
            set;
        }

        

        public rn_v1_var_EventArgs(string var_name, string var_val,RemoteUnit rn)
        {
            _rn = rn;
            Var_Name = var_name;
            Var_Val = var_val;
        }
    }
}
