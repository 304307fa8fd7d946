/*
 * Console variables that register by name when constructed. The console reads them through
 * ValueString and sets them from text through TrySetValue. ConVar<T> keeps the typed value and
 * raises OnValueChanged with the old and new values. The float and bool subclasses parse the text.
 */
using System;
using System.Globalization;

namespace AlvoLor.Core.Commands.ConVars
{
    /// <summary>
    /// A named console variable; it registers itself with the console when created.
    /// </summary>
    public abstract class ConVar
    {
        protected ConVar(string name, string description, ConFlags flags)
        {
            Name = name;
            Description = description;
            Flags = flags;
            // The console registry ignores case, so "SV_Cheats" finds "sv_cheats".
            Console.Register(name, this);
        }

        public string Name { get; private set; }
        public string Description { get; private set; }
        public ConFlags Flags { get; private set; }

        public abstract string ValueString { get; }

        public abstract bool TrySetValue(string text);
    }

    public abstract class ConVar<T> : ConVar
    {
        private T value;

        protected ConVar(string name, T defaultValue, string description, ConFlags flags, Action<T, T> onValueChanged)
            : base(name, description, flags)
        {
            // The default is stored directly, so no change event is raised for it.
            value = defaultValue;
            if (onValueChanged != null)
                OnValueChanged += onValueChanged;
        }

        public event Action<T, T> OnValueChanged;

        public T Value
        {
            get { return value; }
            set { SetValue(value); }
        }

        public override string ValueString
        {
            // Invariant culture keeps the decimal point, for example 0.5 is shown as "0.5" on any
            // system locale.
            get { return Convert.ToString(value, CultureInfo.InvariantCulture); }
        }

        public void SetValue(T value, bool notify = true)
        {
            var old = this.value;
            this.value = value;
            // The value is always stored, but the event is raised only when notify is set and the
            // value really changed.
            if (notify && !Equals(old, value) && OnValueChanged != null)
                OnValueChanged(old, value);
        }
    }

    public class FloatConVar : ConVar<float>
    {
        public FloatConVar(string name, float defaultValue, string description = "", ConFlags flags = ConFlags.None,
            Action<float, float> onValueChanged = null)
            : base(name, defaultValue, description, flags, onValueChanged)
        {
        }

        public override bool TrySetValue(string text)
        {
            float v;
            // Invariant parsing without thousands separators means "1,5" is rejected and the value
            // is left unchanged.
            if (!float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out v))
                return false;
            SetValue(v);
            return true;
        }
    }

    public class BoolConVar : ConVar<bool>
    {
        public BoolConVar(string name, bool defaultValue, string description = "", ConFlags flags = ConFlags.None,
            Action<bool, bool> onValueChanged = null)
            : base(name, defaultValue, description, flags, onValueChanged)
        {
        }

        public override string ValueString
        {
            // Booleans are shown as "1" or "0", the same form that TrySetValue accepts.
            get { return Value ? "1" : "0"; }
        }

        public override bool TrySetValue(string text)
        {
            // Matching ignores case, so "ON" and "True" work; any other text leaves the value
            // unchanged.
            switch (text.ToLowerInvariant())
            {
                case "1": case "true": case "on": SetValue(true); return true;
                case "0": case "false": case "off": SetValue(false); return true;
                default: return false;
            }
        }
    }
}
