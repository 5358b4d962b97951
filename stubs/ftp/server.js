// The FTP server that the FTP jobs are tried and tested against (npm ftp-srv).
// Usage: node server.js ROOT USER PASSWORD
// Serves the folder ROOT on port 21 of 127.0.0.1 to that one account and refuses any other login.
const FtpSrv = require('ftp-srv');

const [root, user, password] = process.argv.slice(2);
const server = new FtpSrv({ url: 'ftp://127.0.0.1:21', pasv_url: '127.0.0.1', pasv_min: 30000, pasv_max: 30100 });
server.on('login', ({ username, password: given }, resolve, reject) => {
    if (username === user && given === password) {
        resolve({ root });
    } else {
        reject(new Error('Login refused'));
    }
});
server.listen();
