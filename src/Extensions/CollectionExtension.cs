using System.Collections.Generic;
using System.Linq;

namespace Resto.Front.Api.FenviLix.Extensions
{
    /// <summary>
    /// Методы расширения для коллекций.
    /// </summary>
    public static class CollectionExtension
    {
        /// <summary>
        /// Проверка модели на <see langword="null"/> или на содержание в ней значений.
        /// </summary>
        /// <typeparam name="TModel">Обобщенный тип модели.</typeparam>
        /// <param name="collection">Коллекция элементов, которую требуется проверить.</param>
        /// <returns><see langword="true"/> - Если коллекция пустая, либо по ссылке на <see langword="null"/>; иначе, возвращается <see langword="false"/>.</returns>
        public static bool IsNullOrEmpty<TModel>(this IEnumerable<TModel> collection)
            => collection == null || !collection.Any();
    }
}
