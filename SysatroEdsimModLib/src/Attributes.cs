/*
 * Attribute classes that mark module classes and fields with descriptive and linking metadata; the
 * TObject constructor reads the description, direction and connection-limit attributes into its
 * properties.
 */
using System;

namespace Sysatro.Edsim.ModLib {
    /// <summary>
    /// Inherited is false, so inheriting attribute lookups do not pass a base class's description
    /// on to its subclasses.
    /// </summary>
    [AttributeUsage ( AttributeTargets.All, AllowMultiple = false, Inherited = false )]
    public class DescriptionAttribute : Attribute {
        public string Description { get; set; }

        public DescriptionAttribute ( string description ) {
            this.Description = description;
        }
    }	
	
    /// <summary>
    /// NoInstance and OneInstance carry no data, so only their presence on a class can matter.
    /// </summary>
    [AttributeUsage ( AttributeTargets.Class, AllowMultiple = false, Inherited = false )]
    public class NoInstanceAttribute : System.Attribute {
        public NoInstanceAttribute () {}
    }	
	
	[AttributeUsage ( AttributeTargets.Class, AllowMultiple = false, Inherited = false )]
    public class OneInstanceAttribute : System.Attribute {
        public OneInstanceAttribute () {}
    }	
	
    [AttributeUsage ( AttributeTargets.Class, AllowMultiple = false, Inherited = true )]
    public class DirectionAttribute : Attribute {
        public EDirection Direction { get; set; }
        public Type SourceType { get; set; }
        public bool? SourceInt { get; set; }

        /// <summary>
        /// The shorter constructors leave SourceType and SourceInt null; SourceInt is nullable, so
        /// an unset value stays distinct from false.
        /// </summary>
        public DirectionAttribute ( EDirection direction ) {
            this.Direction = direction;
        }

        public DirectionAttribute ( EDirection direction, Type stype ) {
            this.Direction = direction;
            this.SourceType = stype;
        }

        public DirectionAttribute ( EDirection direction, Type stype, bool sint ) {
            this.Direction = direction;
            this.SourceType = stype;
            this.SourceInt = sint;
        }
    }

    [AttributeUsage ( AttributeTargets.Class, AllowMultiple = false, Inherited = true )]
    public class LinkAttribute : Attribute {
        public Type[] Types { get; set; }

        public LinkAttribute ( params Type[] types ) {
            this.Types = types;
        }
    }

    /// <summary>
    /// Source and Target share LinkAttribute's Types array. Inherited is true, so an abstract base
    /// such as BTransfer passes its lists on to concrete subclasses; a single null argument gives a
    /// null array.
    /// </summary>
    [AttributeUsage ( AttributeTargets.Class, AllowMultiple = false, Inherited = true )]
    public class SourceAttribute : LinkAttribute {
        public SourceAttribute ( params Type[] types ) : base ( types ) {}
    }

    [AttributeUsage ( AttributeTargets.Class, AllowMultiple = false, Inherited = true )]
    public class TargetAttribute : LinkAttribute {
        public TargetAttribute ( params Type[] types ) : base ( types ) {}
    }
	
    [AttributeUsage ( AttributeTargets.Class, AllowMultiple = false, Inherited = true )]
    public class MaxInOutAttribute : Attribute {
        public int MaxIn { get; set; }
        public int MaxOut { get; set; }

        /// <summary>
        /// The one-argument form sets MaxOut to 0.
        /// </summary>
        public MaxInOutAttribute ( int maxIn ) : this ( maxIn, 0 ) {}

        public MaxInOutAttribute ( int maxIn, int maxOut ) {
            this.MaxIn = maxIn;
            this.MaxOut = maxOut;
        }
    }
}
