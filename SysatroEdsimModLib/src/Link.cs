/*
 * Holds a directed connection from a source object to a target object; both ends stay
 * reassignable.
 */
namespace Sysatro.Edsim.ModLib {
    public class Link {
        public TObject source { get; set; }
        public TObject target { get; set; }
        public Link(TObject source, TObject target) {
            this.source = source;
            this.target = target;
        }
    }
}
