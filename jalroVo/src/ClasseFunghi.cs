/*
 * A row of ClassiFunghi holding a decimal range.
 */
using SQLite;

namespace _jalroVo
{
    [Table("ClassiFunghi")]
    public class ClasseFunghi
    {
        [PrimaryKey]
        public int Id { get; set; }
        public decimal MinValue { get; set; }
        public decimal MaxValue { get; set; }

        /// <summary>
        /// Computed on each read as the midpoint; for example, MinValue 10 and MaxValue 25 give
        /// 17.5.
        /// </summary>
        public decimal Value { get { return (MinValue + MaxValue) / 2; } }
    }
}
