/*
 * Pairs an NCM code with a CEST code as two text properties.
 */
namespace UtilitarioCestView
{
    public class ModeloLstView
    {
        public string Ncm { get; set; }
        public string Cest { get; set; }
    }
}
