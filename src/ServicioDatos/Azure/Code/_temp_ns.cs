// TEMPORARY (lead)
namespace CierreMensual.Azure.Code { internal class _Temp0 { } }
namespace ServicioDatos.Azure.Models { internal class _Temp1 { } }
namespace ServicioDatos.Azure.Utils { internal class _Temp2 { } }
namespace ServicioDatos.Helpers { internal class _Temp3 { } }
namespace System.Ext { internal class _Temp4 { } }
