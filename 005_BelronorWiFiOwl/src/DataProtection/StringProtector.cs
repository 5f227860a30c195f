using System;
using System.Security.Cryptography;
using System.Text;


namespace Belronor.WiFiOwl.DataProtection
{
	/// <summary>
	/// Симметричный шифр для защиты передачи/хранения конфиденциальных данных в виде строки
	/// </summary>
	public class StringProtector
	{
		/// <summary>
		/// Формирует криптографически защищенную строку, полученую из входной строки.
		/// </summary>
		/// <param name="storeType">Тип хранилища, определяющий, на каком уровне необходимо выполнять защиту.</param>
		/// <param name="str">Входная строка для последующего шифрования.</param>
		/// <returns></returns>
		public static string Encrypt(DataProtector.Store storeType, string str)
		{
			// Created outside the try block, so a failure in the constructor is not wrapped.
			DataProtector p = new DataProtector(storeType);

			try
			{
				// The string is converted to UTF-8, protected, then Base64-encoded. Decrypt undoes
				// these steps in reverse order, so it expects exactly the text this method
				// returns.
				byte[] strBytes = Encoding.UTF8.GetBytes(str);
				return Convert.ToBase64String(p.Encrypt(strBytes, null));
			}
			catch (Exception ex)
			{
				// Every failure, including ArgumentNullException for a null str, becomes a plain
				// Exception. Only the original message is kept, with no inner exception, so
				// callers cannot catch the specific type.
				throw new Exception(string.Format("(DataProtection) Can not encrypt string: '{0}'", ex.Message));
			}
		}

        /// <summary>
        /// Формирует криптографически защищенную строку, полученную из входной строки.
        /// </summary>
        /// <param name="str">Входная строка для последующего шифрования.</param>
        /// <returns></returns>
        /// <remarks>
        /// Шифрует входную строку с использованием машинного контекста - в данном случае это аналог выполнения
        /// операции Encrypt(DataProtector.Store.USE_MACHINE_STORE, str);
        /// </remarks>
        [Obsolete("Use Encrypt method with storeType parameter")]
        public static string Encrypt(string str)
        {
            // This overload always uses the machine store. Text it produced must be decrypted with
            // USE_MACHINE_STORE.
            return StringProtector.Encrypt(DataProtector.Store.USE_MACHINE_STORE, str);
        }

		/// <summary>
		/// Получает строку, сформированную методом StringProtector.Encrypt.
		/// </summary>
		/// <param name="storeType">Тип хранилища, определяющий, на каком уровне необходимо выполнять защиту.</param>
		/// <param name="str">Строка для расшифровки.</param>
		/// <returns></returns>
		public static string Decrypt(DataProtector.Store storeType, string str)
		{
			DataProtector p = new DataProtector(storeType);

			try
			{
				// Input that is not valid Base64 throws FormatException here, which is then
				// wrapped the same way as in Encrypt.
				byte[] strBytes = Convert.FromBase64String(str);
				return Encoding.UTF8.GetString(p.Decrypt(strBytes, null));
			}
			catch (Exception ex)
			{
				throw new Exception(string.Format("(DataProtection) Can not decrypt string: '{0}'", ex.Message));
			}
		}

        /// <summary>
        /// Формирует расшифрованую строку из шифрованной входной строки.
        /// </summary>
        /// <param name="str">Входная строка для последующего расшифрования.</param>
        /// <returns></returns>
        /// <remarks>
        /// Расшифровывает входную строку с использованием машинного контекста - в данном случае это аналог выполнения
        /// операции Decrypt(DataProtector.Store.USE_MACHINE_STORE, str);
        /// </remarks>
        [Obsolete("Use Decrypt method with storeType parameter")]
        public static string Decrypt(string str)
        {
            return StringProtector.Decrypt(DataProtector.Store.USE_MACHINE_STORE, str);
        }
    }
}
