/*
 * Declares an internal, empty ville class with no members.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Galvalia.Model {
    class ville {
    }
}
