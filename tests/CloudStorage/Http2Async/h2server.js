// Stand-in for an HTTP/2 web server (h2c, HTTP/2 over TCP without TLS, prior knowledge), started by
// Http2AsyncTests on 127.0.0.1 with a free port (printed on the first line); it answers every request
// (once its body is read) with 200, a text body naming the method, the path and the request body (unzipped
// when its content-encoding is gzip), and ends when its standard input closes.
const http2 = require('http2');
const zlib = require('zlib');
const server = http2.createServer();
server.on('stream', (stream, headers) => {
  const chunks = [];
  stream.on('data', (chunk) => { chunks.push(chunk); });
  stream.on('end', () => {
    const data = Buffer.concat(chunks);
    let received = data.toString();
    if (headers['content-encoding'] === 'gzip') {
      try { received = zlib.gunzipSync(data).toString(); } catch (e) { received = 'not gzip: ' + received; }
    }
    const body = 'h2 ' + headers[':method'] + ' ' + headers[':path'] + (received ? ' ' + received : '');
    stream.respond({ ':status': 200, 'content-type': 'text/plain', 'x-served-by': 'h2server', 'content-length': Buffer.byteLength(body) });
    stream.end(body);
  });
});
server.listen(0, '127.0.0.1', () => console.log(server.address().port));
process.stdin.on('end', () => process.exit(0));
process.stdin.resume();
