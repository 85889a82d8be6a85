/*
 * Builds the exceptions used across the design-time schema code, so their message text lives in
 * one place, and offers two guard helpers that throw them. Most methods only construct and return
 * an exception and leave the throw to the caller, while CheckArgumentNull and
 * ValidateNonEmptyArgument throw directly. FlattenExceptionMessages turns an exception chain into
 * one string.
 */
using System;
using System.Data;
using System.Data.Metadata.Edm;
using System.Text;

namespace JallaRel.Data.Entity.Design.Common
{
	internal static class ExceptionFactory
	{
		internal static ArgumentNullException CreateArgumentNullException(String parameterName)
		{
			return new ArgumentNullException(parameterName);
		}

		/// <summary>
		/// Returns the same reference when it is not null, so a caller can check and assign in one
		/// expression; the class constraint keeps out value types, which could never be null.
		/// </summary>
		internal static T CheckArgumentNull<T>(T value, string parameterName)
			where T: class
		{
			if (null == value)
			{
				throw ExceptionFactory.CreateArgumentNullException(parameterName);
			}
			return value;
		}

		/// <summary>
		/// A null value fails first with ArgumentNullException, then a zero-length string fails
		/// with ArgumentException; a string of only spaces passes.
		/// </summary>
		internal static void ValidateNonEmptyArgument(string value, string parameterName)
		{
			CheckArgumentNull(value, parameterName);
			if (value.Length == 0)
			{
				throw ExceptionFactory.CreateEmptyStringArgumentException(parameterName);
			}
		}

		internal static ArgumentException CreateDuplicateContainerException(string containerName, string otherContainerName)
		{
			return new ArgumentException(string.Format(
				"An EntityContainer with the name '{0}' already exists in the EdmItemCollection containing the EntityContainer '{1}'. Please choose a different model EntityContainer name.",
				containerName, otherContainerName));
		}

		internal static ArgumentException CreateSystemNamespaceException(string namespaceName)
		{
			return new ArgumentException(String.Format(
				"The namespace '{0}' is a system namespace, and cannot be used.",
				namespaceName));
		}

		internal static InvalidOperationException CreateModelNotGeneratedException()
		{
			return ExceptionFactory.CreateInvalidOperationException("The model metadata has not been generated yet, please call GenerateModelMetadata() first.");
		}

		/// <summary>
		/// Starts with the outer message and walks InnerException to the end of the chain, putting
		/// each inner message on its own line with one more tab than the line before. Example: A
		/// wrapping B wrapping C gives A, then a line with one tab and B, then a line with two tabs
		/// and C; with no inner exception the result is just the outer message.
		/// </summary>
		internal static string FlattenExceptionMessages(Exception e)
		{
			StringBuilder sb = new StringBuilder(e.Message);
			int indent = 0;
			for (Exception exceptionToLog = e.InnerException;
				 exceptionToLog != null;
				 exceptionToLog = exceptionToLog.InnerException)
			{
				// The pre-increment gives the first inner message one tab rather than none.
				sb.Append(Environment.NewLine + string.Empty.PadLeft(++indent, '\t') + exceptionToLog.Message);
			}
			return sb.ToString();
		}

		internal static ArgumentException CreateInvalidModelContainerNameException(string modelEntityContainerName)
		{
			return new ArgumentException(String.Format(
				"The modelEntityContainerName parameter '{0}' contains characters that are not valid.",
				modelEntityContainerName));
		}

		internal static ArgumentException CreateInvalidNamespaceNameException(string namespaceName)
		{
			return new ArgumentException(String.Format(
				"The namespaceName parameter '{0}' contains characters that are not valid.",
				namespaceName));
		}

		internal static InvalidOperationException CreateInvalidOperationException(string message)
		{
			return new InvalidOperationException(message);
		}

		/// <summary>
		/// The second argument becomes the exception's parameter name, not part of the message.
		/// </summary>
		internal static ArgumentException CreateNotStoreContainerException(string ecName, string argument)
		{
			return new ArgumentException(string.Format(
				"The EntityContainer '{0}' is not a store EntityContainer.",
				ecName), argument);
		}

		internal static ArgumentException CreateEmptyStringArgumentException(string parameterName)
		{
			return new ArgumentException(string.Format("Parameter '{0}' is not valid. String arguments cannot be empty.", parameterName));
		}

		internal static InvalidOperationException CreateNoGenerationPatternsException(BuiltInTypeKind builtInTypeKind)
		{
			return ExceptionFactory.CreateInvalidOperationException(string.Format("The GlobalItem of type '{0}' has no model generation patterns defined.", builtInTypeKind));
		}

		internal static InvalidOperationException CreateNotSerializableTypeException(BuiltInTypeKind builtInTypeKind)
		{
			return ExceptionFactory.CreateInvalidOperationException(string.Format("The GlobalItem of type '{0}' is not a serializable type.", builtInTypeKind));
		}

		/// <summary>
		/// Keeps the failing exception as InnerException so its cause stays reachable.
		/// </summary>
		internal static StrongTypingException CreateNullColumnValueException(string col, string table, Exception innerException)
		{
			return CreateStrongTypingException(string.Format("The value for column '{0}' in table '{1}' is DBNull", col, table), innerException);
		}

		internal static StrongTypingException CreateStrongTypingException(string message, Exception innerException)
		{
			return new System.Data.StrongTypingException(message, innerException);
		}
	}
}
