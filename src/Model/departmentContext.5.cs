using Microsoft.EntityFrameworkCore;

namespace Galvalia.Model
{
    public partial class departmentContext : DbContext
    {
        

    }

}
