/*
 * Holds one reference-table pairing of a CEST code with an NCM code.
 */
namespace UtilitarioCestView
{
    public class Cest
    {
        public string nCest { get; set; }
        public string nNcm { get; set; }
    }
}
