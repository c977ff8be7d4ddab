/*
 * Groups every CEST listed for one NCM, plus a NovoCest that the confirm flow reads back as the
 * chosen code.
 */
using System.Collections.Generic;

namespace UtilitarioCestView
{
    public class ResumoTabela
    {
        public List<string> listaCest { get; set; }
        public string Ncm { get; set; }
        public string NovoCest { get; set; }
    }
}
