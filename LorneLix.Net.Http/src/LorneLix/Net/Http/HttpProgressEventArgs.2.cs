/*
 * Defines the callback signature for reporting HTTP progress.
 */
namespace LorneLix.Net.Http;

public delegate void HttpProgressEventHandler(HttpProgressEventArgs e);
