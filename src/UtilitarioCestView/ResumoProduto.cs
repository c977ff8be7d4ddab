/*
 * One product row: its database id, its NCM number and its current CEST.
 */
namespace UtilitarioCestView
{
    public class ResumoProduto
    {
        public int Id { get; set; }
        public string Ncm { get; set; }
        public string Cest { get; set; }
    }
}
