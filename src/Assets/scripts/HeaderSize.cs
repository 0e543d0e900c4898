/** @brief the heading level of a rules text section; None where the XML gives none */
public enum HeaderSize
{
    None,
    H1,
    H2,
    H3,
    H4,
    H5,
}
