using System.Collections.Generic;

namespace AdministracionGlobalEntidades
{
    /// <summary>
    /// Datos de quien hace la llamada en curso
    /// </summary>
    public class TransaccionDto
    {
        /// <summary>
        /// Permisos del usuario; null cuando la llamada no trae ninguno (no se filtra nada)
        /// </summary>
        public List<ClaimDto> Claims { get; set; }
    }
}
