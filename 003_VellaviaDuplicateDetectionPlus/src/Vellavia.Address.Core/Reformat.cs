/*
 * Wraps an address formatter chosen by name, created on first use through TypeRegistry with
 * FormatString as its settings. Changing either setting drops the current instance, so the next
 * ReformatAddress or MaxOutputLines call builds a new one. Dispose only drops the reference.
 */
using System;
using System.Runtime.InteropServices;
using Vellavia.Address.Core.Model;
using Vellavia.Utilities.Reflection;

namespace Vellavia.Address.Core
{
    [ComVisible(true)]
    public class Reformat : IDisposable
    {
        private string _formatterName;
        private string _formatString;
        private IAddressFormatter _formatter;

        public Reformat()
        {
            _formatterName = "DefaultFormatter";
        }

        public string Formatter
        {
            get { return _formatterName; }
            set
            {
                if (_formatterName != value)
                {
                    // A name containing "." or "," is ignored and the old name is kept. Null is
                    // accepted and falls back to DefaultFormatter when the formatter is created.
                    if (value == null || value.IndexOfAny(new[] { '.', ',' }) == -1) 
                    { 
                        _formatterName = value; 
                        Close();
                    }
                }
            }
        }

        public string FormatString
        {
            get { return _formatString; }
            set { if (_formatString != value) { _formatString = value; Close(); } }
        }

        private IAddressFormatter AddressFormatter
        {
            get
            {
                // Creation waits until first use, so both settings can be set in any order
                // beforehand.
                if (_formatter == null)
                    _formatter = TypeRegistry<IAddressFormatter>.CreateInstanceWithSettings(Formatter ?? "DefaultFormatter", FormatString);
                return _formatter;
            }
        }

        public string[] ReformatAddress(IPafAddress address)
        {
            return AddressFormatter.Format(address);
        }

        public int MaxOutputLines
        {
            get { return AddressFormatter.MaxOutputLines; }
        }

        private void Close()
        {
            _formatter = null;
        }

        public void Dispose()
        {
            Close();
        }
    }
}
