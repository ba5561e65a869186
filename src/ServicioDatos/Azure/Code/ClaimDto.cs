namespace AdministracionGlobalEntidades
{
    /// <summary>
    /// Permiso de un usuario sobre un elemento: Tipo dice de qué se trata ("consorcios") e Id cuál es
    /// </summary>
    public class ClaimDto
    {
        public string Tipo { get; set; }
        public int Id { get; set; }
    }
}
