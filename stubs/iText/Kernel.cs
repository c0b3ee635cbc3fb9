// Substituto do iText 7 (iText.Kernel): PdfReader, PdfWriter, PdfDocument, paginas e
// retangulos que PdfSign.cs usa, sobre o iTextSharp.LGPLv2.Core.
using Leitor = iTextSharp.text.pdf.PdfReader;

namespace iText.Kernel.Geom
{
    public class Rectangle
    {
        private readonly float _x, _y, _largura, _altura;

        public Rectangle(float x, float y, float width, float height)
        {
            _x = x; _y = y; _largura = width; _altura = height;
        }

        public float GetLeft() => _x;
        public float GetBottom() => _y;
        public float GetRight() => _x + _largura;
        public float GetTop() => _y + _altura;
    }
}

namespace iText.Kernel.Pdf
{
    using iText.Kernel.Geom;

    public class PdfReader : IDisposable
    {
        internal readonly Leitor Leitor;

        public PdfReader(Stream stream)
        {
            using var ms = new MemoryStream();
            stream.CopyTo(ms);
            Leitor = new Leitor(ms.ToArray());
        }

        public void Dispose() => Leitor.Close();
    }

    public class PdfWriter : IDisposable
    {
        internal readonly Stream Saida;
        internal bool FecharSaida = true;

        public PdfWriter(Stream stream) => Saida = stream;

        public void SetCloseStream(bool closeStream) => FecharSaida = closeStream;

        public void Dispose()
        {
            if (FecharSaida) Saida.Dispose();
        }
    }

    public class StampingProperties
    {
        internal bool Anexar;

        public StampingProperties UseAppendMode()
        {
            Anexar = true;
            return this;
        }
    }

    public class PdfPage
    {
        private readonly Leitor _leitor;
        private readonly int _numero;

        internal PdfPage(Leitor leitor, int numero)
        {
            _leitor = leitor;
            _numero = numero;
        }

        public Rectangle GetPageSize()
        {
            var r = _leitor.GetPageSize(_numero);
            return new Rectangle(r.Left, r.Bottom, r.Width, r.Height);
        }
    }

    /// <summary>
    /// Com leitor e escritor, o Dispose grava uma copia re-serializada, com tabela de
    /// referencias cruzadas nova.
    /// </summary>
    public class PdfDocument : IDisposable
    {
        private readonly PdfReader _reader;
        private readonly PdfWriter _writer;

        public PdfDocument(PdfReader reader, PdfWriter writer)
        {
            _reader = reader;
            _writer = writer;
        }

        /// <summary>
        /// This constructor is internal here, while iText 7 exposes PdfDocument(PdfReader)
        /// publicly.
        /// </summary>
        internal PdfDocument(PdfReader reader) => _reader = reader;

        public int GetNumberOfPages() => _reader.Leitor.NumberOfPages;

        public PdfPage GetPage(int pageNum) => new(_reader.Leitor, pageNum);

        public void Dispose()
        {
            // Without a writer this Dispose does nothing and the reader stays open, unlike iText
            // 7, whose PdfDocument.Close also closes its reader.
            if (_writer is null) return;
            var stamper = new iTextSharp.text.pdf.PdfStamper(_reader.Leitor, _writer.Saida);
            stamper.Writer.CloseStream = _writer.FecharSaida;
            stamper.Close();
        }
    }
}
