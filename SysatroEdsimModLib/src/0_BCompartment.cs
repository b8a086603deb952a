using System;
using System.Collections.Generic;

namespace Sysatro.Edsim.ModLib {

	#region Compartment
	/// <summary>
	/// MaxInOut(0,0) here sets the compartment's limits to zero.
	/// </summary>
	[Source ( typeof ( BTransfer ), typeof ( BInput ) )]
	[Target ( typeof ( BTransfer ), typeof ( BOutput ), typeof ( BTool ), typeof ( BEffect ) )]
	[MaxInOut ( 0, 0 )]
	public class BCompartment : TObject {
		public BCompartment () {
		}
	}
	#endregion
	
	#region Transfer
	// Abstract class of a transfer that has one compartment object as source and one compartment object as target
	[Source ( typeof ( BCompartment ) )]
	[MaxInOut (1,1)]
	[Target ( typeof ( BCompartment ) )]
	public abstract class BTransfer : TObject	{
		protected BTransfer () {}
	}
	#endregion
	
	#region Input
	// Abstract class of an input (comes from some unspecified source) that can (or not) have one output satisfying any transfer source criterion
	[MaxInOut (0,1)]
	[Source ( null )]
	[Target ( typeof ( BCompartment ) )]
	public abstract class BInput : TObject {
		protected BInput () {}
	}
	#endregion
	
	#region Output
	// Abstract class of an output which can (or not) have one input satisfying any transfer target requirement
	[MaxInOut (1,0)]
	[Source ( typeof ( BCompartment ) )]
	[Target ( null )]
	public abstract class BOutput : TObject {
		protected BOutput () {}
	}
	#endregion
	
	#region Effect
	// Abstract class of a general effect with one source, which can be a compartment or an effect
	[Source ( typeof(BCompartment), typeof(BEffect) )]
	[Direction ( EDirection.Causal )]
	[MaxInOut ( 1,0 )]
	[Target ( typeof ( BEffect) )]
	public abstract class BEffect : TObject {
		protected BEffect () {}
	}
	#endregion

	#region Tool
	// Abstract class of tools (modules) that have passive links and no events
	// Tools are things that can interact with objects (compartments, transfers, inputs, etc.)
	[Direction( EDirection.None )]
	[MaxInOut(1,0)]
	[Source( typeof (TObject) )]
	[Target( typeof (TObject) )]
	public abstract class BTool : TObject {
		protected BTool () {}
	}
	#endregion 
	
	#region Patient
	// Abstract class of patient (data storage)
	[MaxInOut ( 0, 0 )]
	[Direction ( EDirection.None )]
	[Target ( null )]
	[Source ( null )]
	public abstract class BPatient : TObject {
		protected BPatient () {}
	}
	#endregion 

	/// <summary>
	/// Each property enumerates the classes again on every read; the first argument passed is
	/// "ModObj".
	/// </summary>
	public static class Inventory {
		
		public static List<Type> Objects {
			get { return ReflectionHelper.EnumClasses ( "ModObj", typeof ( TObject ) ); }
		}
		public static List<Type> Compartments {
			get { return ReflectionHelper.EnumClasses ( "ModObj", typeof ( BCompartment ) ); }
		}
		public static List<Type> Transfers {
			get { return ReflectionHelper.EnumClasses ( "ModObj", typeof ( BTransfer ) ); }
		}
		public static List<Type> Inputs {
			get { return ReflectionHelper.EnumClasses ( "ModObj", typeof ( BInput ) ); }
		}
		public static List<Type> Outputs {
			get { return ReflectionHelper.EnumClasses ( "ModObj", typeof ( BOutput ) ); }
		}
		public static List<Type> Effects {
			get { return ReflectionHelper.EnumClasses ( "ModObj", typeof ( BEffect ) ); }
		}
		public static List<Type> Tools {
			get { return ReflectionHelper.EnumClasses ( "ModObj", typeof ( BTool ) ); }
		}
		public static List<Type> Patients {
			get { return ReflectionHelper.EnumClasses ( "ModObj", typeof ( BPatient ) ); }
		}

		/// <summary>
		/// Compartments are checked first; returns null for an object of no known base type.
		/// </summary>
		public static List<Type> TypeList(TObject obj) {
			if (obj is BCompartment)
				return Compartments;
			if (obj is BInput)
				return Inputs;
			if (obj is BOutput)
				return Outputs;
			if (obj is BTransfer)
				return Transfers;
			if (obj is BEffect)
				return Effects;
			if (obj is BTool)
				return Tools;
			if (obj is BPatient)
				return Patients;
			return null;
		}

		/// <summary>
		/// Throws when TypeList returns null, which happens for an object of no known base type.
		/// </summary>
		public static List<string> TypeStringList(TObject obj) {
			var sl = new List<string>();
			foreach (var type in TypeList(obj)) {
				sl.Add(type.Name);
			}
			return sl;
		}
	}
}
