// Namespaces the program's files import; the types they held now sit in Belvizo.
namespace Belvizo.device { }
namespace Belvizo.Forms { }
namespace Belvizo.Rangkaian.network { }
