/*
 * Generic holder pairing a display value with its underlying value.
 */
namespace Dali.Data {
    public class PairValue<X,Y> {
        public X Display { get; set; }
        public Y Value { get; set; }
    }
}
