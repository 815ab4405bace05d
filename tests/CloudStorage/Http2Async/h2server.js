// Stand-in for an HTTP/2 web server (h2c, HTTP/2 over TCP without TLS, prior knowledge), started by
// Http2AsyncTests on 127.0.0.1 with a free port (printed on the first line); it answers every request
// (once its body is read) with 200, a text body naming the method, the path and the request body, and
// ends when its standard input closes.
const http2 = require('http2');
const server = http2.createServer();
server.on('stream', (stream, headers) => {
  let received = '';
  stream.on('data', (chunk) => { received += chunk; });
  stream.on('end', () => {
    const body = 'h2 ' + headers[':method'] + ' ' + headers[':path'] + (received ? ' ' + received : '');
    stream.respond({ ':status': 200, 'content-type': 'text/plain', 'x-served-by': 'h2server', 'content-length': Buffer.byteLength(body) });
    stream.end(body);
  });
});
server.listen(0, '127.0.0.1', () => console.log(server.address().port));
process.stdin.on('end', () => process.exit(0));
process.stdin.resume();
