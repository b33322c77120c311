using System.Threading.Tasks;
using UnityEngine;

namespace Interfaces
{
    /// <summary>
    /// Интерфейс для сервиса тем оформления
    /// </summary>
    public interface IThemeService
    {
        /// <summary>
        /// Текущая загруженная тема
        /// </summary>
        ThemeData CurrentTheme { get; }
        
        /// <summary>
        /// Загружена ли тема
        /// </summary>
        bool IsLoaded { get; }
        
        /// <summary>
        /// Загрузить тему
        /// </summary>
        Task<bool> LoadThemeAsync();
        
        /// <summary>
        /// Получить фоновое изображение по ключу
        /// </summary>
        Texture2D GetBackground(string key);
        
        /// <summary>
        /// Получить цвет по ключу
        /// </summary>
        Color GetColor(string key);
        
        /// <summary>
        /// Получить цвет в формате CSS (hex)
        /// </summary>
        string GetColorCSS(string key);
    }
}
