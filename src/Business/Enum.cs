namespace MIROLIX.SGR.Business.Enum
{
    /// <summary>Invoice states as SAP names them; an underscore stands for a space.</summary>
    public enum FacturasStatus
    {
        Pendiente,
        En_Proceso,
        Pagada,
        Vencida,
        Rechazada
    }

    /// <summary>Tax document types of the invoices (SII codes).</summary>
    public enum DocumentTypeAE
    {
        FacturaAfecta = 33,
        FacturaExenta = 34,
        NotaDebito = 56,
        NotaCredito = 61
    }
}
