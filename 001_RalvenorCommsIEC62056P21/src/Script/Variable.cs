/*
 * A named script variable holding a string value, which can be read as a number in the invariant
 * culture. A CanChange flag can only be set through the constructor.
 */
using System;
using System.Globalization;

namespace Ralvenor.Comms.IEC62056P21.Script
{
	public class Variable
	{
		public Variable() 
		{
			name = "";
			variableValue = null;
		}
		public Variable(string name)
		{
			this.name = name;
			this.variableValue = null;
		}
		public Variable(string name, string variableValue)
		{
			this.name = name;
			this.variableValue = variableValue;
			// Only this overload and the three-argument one set canChange explicitly; the others
			// keep the field default of true.
			this.canChange = true;
		}
		public Variable(string name, string variableValue, bool canChange)
		{
			this.name = name;
			this.variableValue = variableValue;
			this.canChange = canChange;
		}

		private string name = ""; 
		private string variableValue;
		private bool canChange = true;

		public bool CanChange { get { return canChange; } }

		public string Name
		{
			get {return name;}
			set {name = value;}
		}
		public string VariableValue
		{
			get {return variableValue;}
			set {variableValue = value;}
		}

		/// <summary>
		/// Reports whether the value converts to double in the invariant culture. For example,
		/// "1.5" is a number and "abc" is not. A null value converts to 0, so it counts as a
		/// number.
		/// </summary>
		public bool IsNumber { get
		{
			try { Convert.ToDouble(variableValue, CultureInfo.InvariantCulture); return true; }
			catch { return false; } 
		} }
		/// <summary>
		/// Throws for text that does not convert, so check IsNumber first.
		/// </summary>
		public double NumberValue { get { return Convert.ToDouble(variableValue, CultureInfo.InvariantCulture); } }

		/// <summary>
		/// Returns the raw value, which is null when no value was given.
		/// </summary>
		public override string ToString()
		{
			return variableValue;
		}
	}
}
