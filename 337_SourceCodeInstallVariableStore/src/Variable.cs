/*
 * Holds one named installer variable with a type and a value. Only Value raises PropertyChanged,
 * so listeners see Store's updates, encryption and decryption of values, but not renames or type
 * changes.
 */
using System.ComponentModel;

namespace SourceCode.Install.VariableStore
{
    public class Variable : INotifyPropertyChanged
    {
        public Variable(string name, string value, VariableType type = VariableType.Normal)
        {
            Name  = name;
            Value = value;
            Type  = type;
        }

        public string Name { get; set; }

        public VariableType Type { get; set; }

        // NOTE : Value is the only thing that needs to notify.
        private string _value;
        public string Value
        {
            get => _value;
            set {
                // The event fires on every assignment, even when the new value equals the old one.
                _value = value;
                OnPropertyChanged("Value");
            }
        }
        
        public event PropertyChangedEventHandler PropertyChanged;
        
        private void OnPropertyChanged(string name)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
        
        public override string ToString()
        {
            // For example, Name "[X]" with Value "a" gives "[X]: a".
            return string.Format("{0}: {1}", Name, Value);
        }
    }
}
