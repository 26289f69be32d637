namespace RalreLin.Common.Signatures
{
    /// <summary>
    /// The kind of document a signature cites.
    /// </summary>
    public enum SignatureType
    {
        /// <summary>
        /// A legal act by its publication, e.g. Dz.U.2020.1740.
        /// </summary>
        Akt,

        /// <summary>
        /// An act of local law, by its publication in an official journal.
        /// </summary>
        SignatureLegislation,

        /// <summary>
        /// A judgment by its case signature, e.g. I CSK 1/20.
        /// </summary>
        Orzeczenie,

        /// <summary>
        /// A judgment by the place it was published, e.g. OSNC 2005, nr 1, poz. 5.
        /// </summary>
        OrzeczenieMiejscePublikacji
    }
}
