// Stand-in for the MailEncoding MIME library, which is not served: the three value lists the
// code sets on entities it builds. Parsing and writing are handed to MimeKit (see MimeEntity).
namespace MailEncoding
{
    /// <summary>Media types an entity can be given. Image has no subtype of its own: when the
    /// message is written it takes MimeKit's image type for the entity's file name, or
    /// application/octet-stream when the name does not name an image.</summary>
    public enum MediaType_enum
    {
        Multipart_mixed,
        Application_octet_stream,
        Image,
        Image_jpeg,
        Image_gif,
        Image_tiff,
        Text_plain,
        Text_html
    }

    /// <summary>Content-Disposition types.</summary>
    public enum ContentDisposition_enum
    {
        Inline,
        Attachment
    }

    /// <summary>Content-Transfer-Encoding values.</summary>
    public enum ContentTransferEncoding_enum
    {
        Base64,
        QuotedPrintable
    }
}
